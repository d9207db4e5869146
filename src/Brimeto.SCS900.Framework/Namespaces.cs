// Namespaces that files import without using a type from them.
namespace Brimeto.SCS900.Base { }
namespace Brimeto.SCS900.InformApplications.ProData { }
namespace Brimeto.SCS900.Framework.CrashHandler { }
