/*
 * Carries one progress report for installing the client printer: a title, comments, a percentage
 * and an error flag; the parameterless constructor leaves Percent at zero and Error false.
 */
namespace CALRITRA.Compagnons.TAI.Events
{
    /// <summary>
    /// Avancement de l'installation de l'imprimante du poste client.
    /// </summary>
    public class ClientPrinterInstallProgress
    {
        public ClientPrinterInstallProgress()
        {
        }

        public ClientPrinterInstallProgress(string title, string comments, int percent, bool error)
        {
            Title = title;
            Comments = comments;
            Percent = percent;
            Error = error;
        }

        public string Title { get; set; }
        public string Comments { get; set; }
        public int Percent { get; set; }
        public bool Error { get; set; }
    }
}
