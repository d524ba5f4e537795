// NewVisitorPopup.cs imports these two namespaces; nothing is declared in them.
namespace ObvaLin.UI
{
}

namespace ObvaLin.Core.Models.ManTypes
{
}
