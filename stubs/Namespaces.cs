// Stand-in for namespaces of libraries that src imports with `using` but takes nothing from.
namespace TB { }
namespace TB.ComposerMetaData { }
namespace SimpleJSON { }
namespace Ixdedor { }
namespace iPhone.Utils { }
