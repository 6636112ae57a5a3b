/*
 * Holds sound names as string constants, of the kind taken by iSoundPlayer methods, and an enum of
 * the four swipe directions.
 */
namespace ValbeVel
{
    public static class Sounds
    {
        public const string questionCorrect = "questionCorrect";
        public const string questionWrong = "questionWrong";
        public const string winScreenCheer = "winScreenCheer";
        public const string winScreenHit = "winScreenHit";
        public const string winScreenMusic = "winScreenMusic";
        public const string winScreenPointCountDownLoop = "winScreenPointCountDownLoop";
        public const string winScreenPointCountUpLoop = "winScreenPointCountUpLoop";
        /// <summary>
        /// startGame maps to the titleScreenEnding name, so preparing or playing Sounds.startGame
        /// uses that sound.
        /// </summary>
        public const string startGame = "titleScreenEnding";
    }

    public enum SwipeDirections
    {
        Left,
        Right,
        Up,
        Down
    }
}
