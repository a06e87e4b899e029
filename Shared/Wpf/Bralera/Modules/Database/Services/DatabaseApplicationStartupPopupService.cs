namespace Bralera.Modules.Database.Services
{
    /// <summary>
    /// Runs the database's popups at the program's start.
    /// </summary>
    public class DatabaseApplicationStartupPopupService
    {
        public void OnApplicationStartup()
        {
        }
    }
}
