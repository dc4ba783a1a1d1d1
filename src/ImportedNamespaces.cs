// Namespaces some files import from libraries that are not here, though nothing in them is used;
// an empty namespace satisfies such a using only inside the same compilation.
namespace Boomlagoon.JSON {}
namespace Holiday.Crew {}
namespace AOTModelBridge {}
