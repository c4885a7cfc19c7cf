namespace LANRAREL
{
    /// <summary>
    /// The session's keep-alive: when the last one was sent and answered, in realtime seconds,
    /// and whether one is still waiting for its answer.
    /// </summary>
    public static class KeepAlive
    {
        public static bool IsSending = false;
        public static float Lastsend = 0.0f;
        public static float LastReceive = 0.0f;
    }
}
