// State shown by a door operation button (Interior.DoorOperation), and the special values around it.
public enum DoorOpBttnType
{
    NotImplemented = -2,    // NumWordsSecondLine value of an operation with no door
    Remove = -1,            // AssignButton: detach the button
    Busy = 0,               // door moving: the button flickers
    Closed = 1,
    Open = 2,
}
