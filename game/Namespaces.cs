// Namespaces that src names only in `using` lines; declared empty here so those lines compile.
namespace Constants { }
namespace UnityEngineX { }
namespace zalnerel { }
namespace zalnerel.Actions { }
namespace zalnerel.FlightCore { }
