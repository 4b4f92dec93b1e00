// Stand-in for namespaces that game files import (`using X;`) without using any type from them (GARNODOR utilities, SRF, SimpleJSON, ...):
// one empty marker type each, named so that it cannot clash with a name those files use, only makes the namespace exist.
namespace GARNODORUtility { public static class GARNODORUtilityNamespaceMarker { } }
namespace SRF { public static class SRFNamespaceMarker { } }
namespace SimpleJSON { public static class SimpleJSONNamespaceMarker { } }
namespace SelvoTro.Networking { public static class SelvoTroNetworkingNamespaceMarker { } }
namespace RESTfulInterfaces { public static class RESTfulInterfacesNamespaceMarker { } }
namespace Tacticz { public static class TacticzNamespaceMarker { } }
namespace PracticeMode { public static class PracticeModeNamespaceMarker { } }
namespace GameScene { public static class GameSceneNamespaceMarker { } }
namespace ExtensionMethods { public static class ExtensionMethodsNamespaceMarker { } }
namespace EnumToInt { public static class EnumToIntNamespaceMarker { } }
namespace ArenaBreak { public static class ArenaBreakNamespaceMarker { } }
namespace TwistedOakCollectionAndTest { public static class TwistedOakCollectionAndTestNamespaceMarker { } }
