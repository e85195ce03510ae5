namespace Expand.My.Resources
{
    /// <summary>
    /// T-SQL scripts run through sqlcmd by the duplicate index command.
    /// </summary>
    public static class DbScripts
    {
        public static string tblkCostCodesSetIdIdentityOff => "SET IDENTITY_INSERT tblkCostCodes OFF";

        public static string tblkCostCodesSetIdIdentityOn => "SET IDENTITY_INSERT tblkCostCodes ON";
    }
}
