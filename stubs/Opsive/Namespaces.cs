// Stand-in for the Third Person Controller library's sub-namespaces that the game's files import but take no type from.
// Each holds one internal marker so that the game's `using` directives resolve; nothing else is declared here.
namespace Opsive.ThirdPersonController.AI { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Movement { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Input { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Networking { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Traits { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Wrappers { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Wrappers.Input { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Abilities.Items { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Abilities.Aiming { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Abilities.Services { internal static class NamespaceMarker { } }
namespace Opsive.ThirdPersonController.Abilities.Stats { internal static class NamespaceMarker { } }
