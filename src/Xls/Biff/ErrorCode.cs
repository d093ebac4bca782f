/*
 * Maps a BIFF error-code byte to the error text a spreadsheet shows, for example 7 to "#DIV/0!";
 * any byte other than the seven listed codes returns null.
 */
namespace DataStreamParser.Xls.Biff
{
    internal class ErrorCode
    {
        public static string Lookup(byte errorCode)
        {
            switch (errorCode)
            {
                case 0:
                    return "#NULL!";
                case 7:
                    return "#DIV/0!";
                case 15:
                    return "#VALUE!";
                case 23:
                    return "#REF!";
                case 29:
                    return "#NAME?";
                case 36:
                    return "#NUM!";
                case 42:
                    return "#N/A";
                default:
                    return null;
            }
        }
    }
}
