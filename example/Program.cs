// Plays the engine's part: creates the SystemHolder and calls it as the engine would, Awake once, then a frame's Update.
var holder = new SystemHolder();
holder.Awake();
holder.Update();
