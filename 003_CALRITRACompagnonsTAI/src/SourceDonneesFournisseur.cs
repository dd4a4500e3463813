/*
 * Lists the database providers a data source can use, numbered from zero to three.
 */
using CALRITRA.Compagnons.TAI.TravauxImpression;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace CALRITRA.Compagnons.TAI
{
    public enum SourceDonneesFournisseur
    {
        SQLServer = 0, //OleDb
        Oracle = 1,
        ODBC = 2,
        OLEDB = 3
    }
}
