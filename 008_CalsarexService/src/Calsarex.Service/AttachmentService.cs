/*
 * Attachment data access with only what DbBase<Attachment> provides.
 */
using Calsarex.Domain;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class AttachmentService : DbBase<Attachment>
    {
    }
}
