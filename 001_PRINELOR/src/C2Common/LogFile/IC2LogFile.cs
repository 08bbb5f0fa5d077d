namespace C2Common.LogFile
{
    /// <summary>A log that takes informational messages.</summary>
    public interface IC2LogFile
    {
        void LogInfoMessage(string strMessage);
    }
}
