// Namespaces the head's files import that hold nothing they use (nothing declares them elsewhere).
namespace ValleTo.Behaviors
{
}

namespace ValleTo.IServices
{
}
