namespace Zalrivex.Skyline.Converter.Common
{
    public class ConverterEnums
    {
        public enum ErrLogType
        {
            Error,
            Information,
            Warning
        }
    }

    /// <summary>
    /// Outcome of the SqlClient calls in DatabaseHelper.
    /// </summary>
    public enum DbOperation
    {
        Success,
        DatabaseNotExists,
        LoginFailed,
        PermissionIssue
    }
}
