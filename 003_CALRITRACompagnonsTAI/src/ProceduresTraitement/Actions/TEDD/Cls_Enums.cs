/*
 * Enumerates sending kinds, authentication modes and sender filter fields for the TEDD action.
 */
namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.Actions.TEDD
{
    public enum SendingType
    {
        /// <summary>
        /// Explicit values skip 2 and 3.
        /// </summary>
        Payslip = 1,
        Invoice = 4,
        Contract = 5
    }

    public enum AuthType
    {
        Account = 0,
        APIKey = 1
    }

    public enum SenderFilterField
    {
        Identifier = 0,
        Name = 1
    }
}
