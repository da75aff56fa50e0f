// Stand-in for the Third Person Controller library's Constants (names of the look input axes).
namespace Opsive.ThirdPersonController
{
    public static class Constants
    {
        // The camera look axes; the game's Steam controller binding feeds the same two names.
        public const string YawInputName = "Mouse X";
        public const string PitchInputName = "Mouse Y";
    }
}
