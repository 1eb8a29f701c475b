/*
 * Gives static access to the program's services and helpers. Each getter builds a new object with
 * its parameterless constructor on every read, with no field, cache or lock.
 * ServiceFactory.ColumnService.X() followed by ServiceFactory.ColumnService.Y() therefore runs on
 * two separate instances. A caller that needs one instance across several calls must hold it in a
 * local. The class keeps no state, and the order of the properties carries no meaning.
 */
namespace Calsarex.Service
{
    /// <summary>
    /// 服务工厂
    /// </summary>
    public class ServiceFactory
    {
        /// <summary>
        /// Same shape as every property below: a new instance per read, nothing shared between
        /// reads through this class.
        /// </summary>
        public static AreaService AreaService
        {
            get { return new AreaService(); }
        }

        public static AttachedService AttachedService
        {
            get { return new AttachedService(); }
        }

        public static AuditActivityService AuditActivityService
        {
            get { return new AuditActivityService(); }
        }

        public static ColumnService ColumnService
        {
            get { return new ColumnService(); }
        }

        public static ConfigStrategyService ConfigStrategyService
        {
            get { return new ConfigStrategyService(); }
        }

        public static CreateLogService CreateLogService
        {
            get { return new CreateLogService(); }
        }

        public static DbService DbService
        {
            get { return new DbService(); }
        }

        public static DownloadService DownloadService
        {
            get { return new DownloadService(); }
        }

        public static DynamicFormService DynamicFormService
        {
            get { return new DynamicFormService(); }
        }

        public static FieldService FieldService
        {
            get { return new FieldService(); }
        }

        public static FormAreaService FormAreaService
        {
            get { return new FormAreaService(); }
        }

        public static FormDateService FormDateService
        {
            get { return new FormDateService(); }
        }

        public static FormOptionService FormOptionService
        {
            get { return new FormOptionService(); }
        }

        public static FormService FormService
        {
            get { return new FormService(); }
        }

        public static FormUploadService FormUploadService
        {
            get { return new FormUploadService(); }
        }

        /// <summary>
        /// Built the same way as the services, a new object on each read.
        /// </summary>
        public static HistoryBakHelper HistoryBakHelper
        {
            get { return new HistoryBakHelper(); }
        }

        public static MemberService MemberService
        {
            get { return new MemberService(); }
        }

        public static MenuService MenuService
        {
            get { return new MenuService(); }
        }

        public static ModelService ModelService
        {
            get { return new ModelService(); }
        }

        public static ModuleService ModuleService
        {
            get { return new ModuleService(); }
        }

        public static NewsConfigService NewsConfigService
        {
            get { return new NewsConfigService(); }
        }

        public static NewsTempService NewsTempService
        {
            get { return new NewsTempService(); }
        }

        public static OperateLogService OperateLogService
        {
            get { return new OperateLogService(); }
        }

        public static PluginService PluginService
        {
            get { return new PluginService(); }
        }

        public static RelationService RelationService
        {
            get { return new RelationService(); }
        }

        public static SensitiveWordService SensitiveWordService
        {
            get { return new SensitiveWordService(); }
        }

        public static SiteInfoService SiteInfoService
        {
            get { return new SiteInfoService(); }
        }

        public static SubjectClassService SubjectClassService
        {
            get { return new SubjectClassService(); }
        }

        public static SubjectColumnService SubjectColumnService
        {
            get { return new SubjectColumnService(); }
        }

        public static SubjectService SubjectService
        {
            get { return new SubjectService(); }
        }

        public static SubmitFormService SubmitFormService
        {
            get { return new SubmitFormService(); }
        }

        public static UploadFilesService UploadFilesService
        {
            get { return new UploadFilesService(); }
        }

        public static UploadService UploadService
        {
            get { return new UploadService(); }
        }

        public static WorkFlowLogsService WorkFlowLogsService
        {
            get { return new WorkFlowLogsService(); }
        }

        public static WorkFlowService WorkFlowService
        {
            get { return new WorkFlowService(); }
        }
    }
}
