using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.ezEIP.EnumType;

namespace Calsarex.Service
{
    public class AttachmentService : DbBase<Attachment>
    {
    }
}
