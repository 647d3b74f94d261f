namespace Network
{
    public static class PredictedSpawnHelper
    {
        /// <summary>
        /// Tells apart the kinds of predicted spawns in a prediction key.
        /// </summary>
        public enum Tag : byte
        {
            Rune
        }
    }
}
