// Stand-in for the TMMsgMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace TMMsgMsg
{
    public partial class CVTimeZone
    {
        public int TimeZoneID { get; set; }
        public string TimeZoneName { get; set; }
    }

    public partial class CreateTaskReq
    {
        public TMMsgMsg.TaskInfo taskInfo { get; set; }
    }

    public partial class CreateTaskResp
    {
        public List<string> jobIds { get; set; } = new List<string>();
    }

    public enum FreqType
    {
        OneTime,
    }

    public partial class GetTaskListReq
    {
    }

    public enum InitFromType
    {
        INIT_FROM_CLIENT,
    }

    public partial class Pattern
    {
        public TMMsgMsg.FreqType freq_type { get; set; }
        public int freq_recurrence_factor { get; set; }
        public int active_end_occurence { get; set; }
        public int active_end_time { get; set; }
        public int active_end_date { get; set; }
        public TMMsgMsg.CVTimeZone timeZone { get; set; }
        public uint calendarId { get; set; }
        public int freq_subday_interval { get; set; }
        public int freq_relative_interval { get; set; }
        public uint active_start_date { get; set; }
        public int active_start_time { get; set; }
    }

    public partial class SubTask
    {
        public TMMsgMsg.TaskOperationType operationType { get; set; }
        public string subTaskName { get; set; }
        public TMMsgMsg.SubTaskType subTaskType { get; set; }
    }

    public partial class SubTaskInfo
    {
        public CvEntitiesMsg.JobOption options { get; set; }
        public TMMsgMsg.SubTask subTask { get; set; }
    }

    public enum SubTaskType
    {
        RESTORE,
        NORMAL_BACKUP,
    }

    public enum TagType
    {
        POST_CREATE_TASK_REQ = 1,
        CREATE_TASK_RESP = 2,
        COM_GENERIC_RESP = 3,
    }

    public partial class Task
    {
        public uint runUserId { get; set; }
        public TMMsgMsg.InitFromType initiatedFrom { get; set; }
        public TMMsgMsg.TaskType taskType { get; set; }
        public long sequenceNumber { get; set; }
        public string description { get; set; }
        public TMMsgMsg.TaskFlags taskFlags { get; set; }
    }

    public partial class TaskFlags
    {
    }

    public partial class TaskInfo
    {
        public List<TMMsgMsg.SubTaskInfo> subTasks { get; set; } = new List<TMMsgMsg.SubTaskInfo>();
        public List<CvEntitiesMsg.GenericEntity> associations { get; set; } = new List<CvEntitiesMsg.GenericEntity>();
        public TMMsgMsg.Task task { get; set; }
    }

    public enum TaskOperationType
    {
        OP_EDISCOVERY_DATASOURCE,
        COMPLIANCE_SEARCH,
        kSubmitOOBRestore,
        kPowerRestoreTask,
        kINodeReferenceCopy,
        INFORMATION_MANAGEMENT,
        CVReferenceCopy,
        SEARCH,
        RESTORE,
        // Other names of the operations above, as csBase.CreateTaskInfo reads them: a compliance
        // director job is built as information management (or reference copy), and the restores
        // submitted by dmSchedule as a search restore.
        JOB_ADMIN_TASK_WEBSERVER_MOSS_COMPLIANCE_DIRECTOR = INFORMATION_MANAGEMENT,
        REFERENCE_JOB_ADMIN_TASK_WEBSERVER_MOSS_COMPLIANCE_DIRECTOR = CVReferenceCopy,
        RESTORE_COPYPRECEDENCE = SEARCH,
        RESTORE_RESULT_PREVIEW = SEARCH,
    }

    public enum TaskType
    {
        IMMEDIATE,
    }
}
