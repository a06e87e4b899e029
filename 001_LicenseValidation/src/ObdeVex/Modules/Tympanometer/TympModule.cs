namespace ObdeVex.Modules.Tympanometer
{
    /// <summary>
    /// The tympanometry module of the ObdeVex program, one for the whole run.
    /// </summary>
    public class TympModule
    {
    }
}
