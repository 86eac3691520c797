// Stand-in for the MiniJSON, SimpleJSON and PowerTools libraries: src/ only names their namespaces in unused usings.
namespace MiniJSON { internal static class Placeholder { } }
namespace SimpleJSON { internal static class Placeholder { } }
namespace PowerTools { internal static class Placeholder { } }
