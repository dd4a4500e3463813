using System;

namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    /// <summary>
    /// Lecture des propriétés d'impression enregistrées (structure DEVMODE de Windows, en Unicode).
    /// </summary>
    public static class PrinterHelper
    {
        // Positions des champs dans la structure DEVMODEW : dmDeviceName occupe 32 caractères Unicode.
        private const int offsetOrientation = 76;
        private const int offsetCopies = 86;
        private const short DMORIENT_PORTRAIT = 1;

        /// <summary>
        /// VRAI si les propriétés d'impression sont en portrait.
        /// </summary>
        public static bool GetOrientationFromDevMode(byte[] devmode)
        {
            if (devmode == null)
                throw new ArgumentNullException("devmode");
            return BitConverter.ToInt16(devmode, offsetOrientation) == DMORIENT_PORTRAIT;
        }

        /// <summary>
        /// Nombre de copies des propriétés d'impression.
        /// </summary>
        public static short GetCopiesFromDevMode(byte[] devmode)
        {
            if (devmode == null)
                throw new ArgumentNullException("devmode");
            return BitConverter.ToInt16(devmode, offsetCopies);
        }
    }
}
