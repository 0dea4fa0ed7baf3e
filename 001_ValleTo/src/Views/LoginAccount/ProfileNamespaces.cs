// Namespaces that the profile page names only in `using` lines; nothing from them is used.
namespace ValleTo.Teams { }
namespace ValleTo.Clases.LocalDbModels { }
