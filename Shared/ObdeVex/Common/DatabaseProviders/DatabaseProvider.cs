namespace ObdeVex.Common.DatabaseProviders
{
    /// <summary>
    /// The program's database, for the module type that the program registers.
    /// </summary>
    public class DatabaseProvider : IDatabaseProvider
    {
        private readonly ModuleType moduleType;

        public DatabaseProvider(ModuleType moduleType)
        {
            this.moduleType = moduleType;
        }
    }
}
