// Stand-in for the umw engine, not the engine: namespaces the code names only in using lines
// (a namespace needs a type to exist).
namespace umw.BaseClass { public static class NamespaceMarker { } }
namespace umw.Def { public static class NamespaceMarker { } }
namespace umw.Def2D { public static class NamespaceMarker { } }
namespace umw.Def2D.Event { public static class NamespaceMarker { } }
namespace umw.Extensions { public static class NamespaceMarker { } }
namespace umw.Extention { public static class NamespaceMarker { } }
namespace umw.Extentions { public static class NamespaceMarker { } }
namespace umw.UI { public static class NamespaceMarker { } }
namespace umw.UserInterface { public static class NamespaceMarker { } }
namespace UMWExtensionMethod { public static class NamespaceMarker { } }
