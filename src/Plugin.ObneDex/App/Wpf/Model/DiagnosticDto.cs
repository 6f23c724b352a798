/*
 * Plain settable data for one diagnostic entry; DiagnosticViewModel binds a live collection of
 * these.
 */
namespace Plugin.ObneDex.App.Wpf.Model
{
    public class DiagnosticDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsError { get; set; }

        public string Description { get; set; }
    }
}
