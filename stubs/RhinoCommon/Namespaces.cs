// Stand-in namespaces that the plug-ins name only in using lines.
namespace Rhino.Collections { internal class Empty { } }
namespace Rhino.DocObjects { internal class Empty { } }
namespace Rhino.FileIO { internal class Empty { } }
namespace Rhino.Geometry.Collections { internal class Empty { } }
namespace Rhino.Input.Custom { internal class Empty { } }
namespace Rhino.UI { internal class Empty { } }
namespace Grasshopper.GUI.Base { internal class Empty { } }
namespace GH_IO.Collections { internal class Empty { } }
namespace GH_IO.Geometry { internal class Empty { } }
namespace GH_IO.Transport { internal class Empty { } }
