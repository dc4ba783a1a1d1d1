// Stand-in for outside libraries the game imports but uses nothing from: Boomlagoon.JSON, Holiday.Crew, AOTModelBridge.
// An empty namespace satisfies such a using only inside the same compilation, so this file is compiled into the game
// project, not into Stubs.
namespace Boomlagoon.JSON { }
namespace Holiday.Crew { }
namespace AOTModelBridge { }
