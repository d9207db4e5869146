// Namespaces that files import without using a type from them.
namespace Brimeto.SCS900.Base { }
namespace Brimeto.SCS900.Framework.Business { }
namespace Brimeto.SCS900.InformApplications.ProData { }
namespace Brimeto.SCS900.Framework.CrashHandler { }
namespace Brimeto.SCS900.Framework.Utils.Resources { }
namespace Brimeto.SCS900.Framework.VisualControl { }
namespace Brimeto.SCS900.Tools.TestAPI { }
namespace Brimeto.SCS900.Data.ProData.Interface { }
