namespace ActivationEnums {
	internal enum ActivationStatus
	{
		ClientOnly,
		ServerClient,
		ServerUnreachable
	}
}
