/*
 * Names the two XR controller buttons; Grab is 0 and Trigger is 1.
 */
namespace Network
{
    public enum XrControllerButtons
    {
        Grab,
        Trigger
    }
}
