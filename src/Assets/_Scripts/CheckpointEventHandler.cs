// Listener of a mission's checkpoint changes (Mission.AddCheckpointListener): called with the checkpoint reached.
public delegate void CheckpointEventHandler(Checkpoint checkpoint);
