using Microsoft.Practices.Prism.Events;

namespace CALRITRA.Compagnons.TAI.Events
{
    /// <summary>
    /// Avancement de l'installation de l'imprimante du poste client.
    /// </summary>
    public class ClientPrinterInstallEvent : CompositePresentationEvent<ClientPrinterInstallProgress>
    {
    }
}
