/*
 * Names the Windows service and its custom command code for sending a test mail.
 */
namespace RstMailServiceUtils
{
    public static class MailServiceConsts
    {
        public const string SERVICE_NAME = "RstMailService";

        public const int SendTestMailCustomCommandCode = 0X00000080;
    }
}
