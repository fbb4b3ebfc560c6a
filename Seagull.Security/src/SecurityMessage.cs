namespace Seagull.Security
{
    /// <summary>
    /// Texts of the security messages; every name of MsgNum that callers use is the one message
    /// 1015: {0} user, {1} permission, {2} application.
    /// </summary>
    public static class SecurityMessage
    {
        public enum MsgNum
        {
            User_DoesNotHaveThatRight_1015 = 1015,
            E1015 = User_DoesNotHaveThatRight_1015,
            AccessDenied = User_DoesNotHaveThatRight_1015,
            COMMON_SEC_MANAGEER_ACCESS_DENIED = User_DoesNotHaveThatRight_1015,
            CREntryNoPermission = User_DoesNotHaveThatRight_1015,
            IDU_USER_NO_RIGHTS = User_DoesNotHaveThatRight_1015,
            Seagull_Authorization_Test_203 = User_DoesNotHaveThatRight_1015,
            mnuReportAccessDenied2 = User_DoesNotHaveThatRight_1015
        }

        public static string GetDescription(MsgNum msgNum, params string[] parameters)
        {
            string text = Properties.Resources.ResourceManager.GetString("Message" + (int)msgNum);
            return string.Format(text, parameters);
        }
    }
}
