// What changed the interior, as sent to Interior.DoorsStatesChangedReceivers (OnInteriorChanged(int cam1Doors2)).
public enum CrewDoorOpType
{
    closed = 1,     // seen from the camera, doors closed
    opened = 2,     // a door opened
}
