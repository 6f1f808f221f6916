using System;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// Configuration of a Job. <see cref="JobConfig"/> uses the builder pattern and allows 
    /// specifying the project name, version, description, and timeout for a new job.
    /// Use in <see cref="Server.scheduleJob(JobConfig)"/>.
    /// </summary>
    public class JobConfig
    {
        /// <summary>
        /// Defaults used by the shorter constructors: the description "PRO API job" and a one-hour
        /// timeout.
        /// </summary>
        private static string DEFAULT_SESSION_NAME = "PRO API job";
        private static TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromHours(1);

        /** By using the Java value of EPOCH (00:00:00, January 1, 1970) as a default, the time is correctly
            handled for jobs scheduled in the past. The server will handle the job as if it was scheduled
            in the past.
         */
        internal static DateTime DEFAULT_SCHEDULE_AT = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private String projectName;
        private String projectVersion;
        private TimeSpan timeout;
        private String sessionName;
        private DateTime scheduleAt;
        private ProcedureCall procedureCall;

        /// <summary>
        /// Returns the name of the project for this job. 
        /// </summary>
        public String ProjectName
        {
            get { return projectName; }
        }

        /// <summary>
        /// Returns the version of the project for this job.
        /// </summary>
        public String ProjectVersion
        {
            get { return projectVersion; }
        }

        /// <summary>
        /// Returns the timeout for this job.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return timeout; }
        }

        /// <summary>
        /// Returns the description for this job.
        /// </summary>
        public String Description
        {
            // The description is stored as the session name; both names refer to one value.
            get { return sessionName; }
        }

        /// <summary>
        /// Returns the time the job should be scheduled at.
        /// </summary>
        public DateTime ScheduleAt
        {
            get { return scheduleAt; }
        }

        /// <summary>
        /// Returns the initial <see cref="ProcedureCall"/> that will be executed in a job.
        /// </summary>
        public ProcedureCall ProcedureCall
        {
            get { return procedureCall; }
        }

        /// <summary>
        /// Creates a new job configuration.
        /// </summary>
        /// <param name="projectName">the name of the project</param>
        /// <param name="projectVersion">the version of the project</param>
        /// <param name="procedureCall">the name of the procedure call to start the project with</param>
        public JobConfig(String projectName, String projectVersion, ProcedureCall procedureCall) :
            this(projectName, projectVersion, DEFAULT_SESSION_NAME, DEFAULT_TIMEOUT, DEFAULT_SCHEDULE_AT, procedureCall)
        { }

        /// <summary>
        /// Creates a new job configuration.
        /// </summary>
        /// <param name="projectName">the name of the project</param>
        /// <param name="projectVersion">the version of the project</param>
        /// <param name="description">the description for this job</param>
        /// <param name="procedureCall">the name of the procedure call to start the project with</param>
        public JobConfig(String projectName, String projectVersion, String description, ProcedureCall procedureCall) :
            this(projectName, projectVersion, description, DEFAULT_TIMEOUT, DEFAULT_SCHEDULE_AT, procedureCall)
        { }

        /// <summary>
        /// Creates a new job configuration.
        /// </summary>
        /// <param name="projectName">the name of the project</param>
        /// <param name="projectVersion">the version of the project</param>
        /// <param name="timeout">the timeout for this job</param>
        /// <param name="procedureCall">the name of the procedure call to start the project with</param>
        public JobConfig(String projectName, String projectVersion, TimeSpan timeout, ProcedureCall procedureCall) :
            this(projectName, projectVersion, DEFAULT_SESSION_NAME, timeout, DEFAULT_SCHEDULE_AT, procedureCall)
        { }

        /// <summary>
        /// Creates a new job configuration.
        /// </summary>
        /// <param name="projectName">the name of the project</param>
        /// <param name="projectVersion">the version of the project</param>
        /// <param name="description">the description for this job</param>
        /// <param name="timeout">the timeout for this job</param>
        /// <param name="procedureCall">the name of the procedure call to start the project with</param>
        public JobConfig(String projectName, String projectVersion, String description, TimeSpan timeout, ProcedureCall procedureCall) :
            this(projectName, projectVersion, description, timeout, DEFAULT_SCHEDULE_AT, procedureCall)
        { }

        /// <summary>
        /// Creates a new job configuration.
        /// </summary>
        /// <param name="projectName">the name of the project</param>
        /// <param name="projectVersion">the version of the project</param>
        /// <param name="sessionName">the description for this job</param>
        /// <param name="timeout">the timeout for this job</param>
        /// <param name="scheduleAt">A DateTime when the Job should be scheduled at (in UTC time).</param>
        /// <param name="procedureCall">the name of the procedure call to start the project with</param>
        public JobConfig(String projectName, String projectVersion, String sessionName, TimeSpan timeout, DateTime scheduleAt, ProcedureCall procedureCall)
        {
            // Checked explicitly before the generic validator with a clearer message, because
            // scheduleJob sends this call as the job's main procedure.
            if (procedureCall == null)
            {
                throw new ArgumentException("You need to specify at least one procedure");
            }

            this.projectName = projectName;
            this.projectVersion = projectVersion;
            this.sessionName = sessionName;
            // Any TimeSpan is accepted; scheduleJob converts it to whole milliseconds in an int.
            this.timeout = timeout;
            this.scheduleAt = scheduleAt;
            this.procedureCall = procedureCall;
            // Runs after all fields are set, so every field is validated.
            NullAndEmptyValidator.validate(this);
        }

        /// <summary>
        /// Converts a <see cref="JobConfig"/> object to a string.
        /// </summary>
        /// <returns>a <see cref="JobConfig"/> object converted to a string.</returns>
        public override string ToString()
        {
            return "JobConfig{" +
                "projectName='" + projectName + '\'' +
                ", projectVersion='" + projectVersion + '\'' +
                ", timeout=" + timeout +
                ", sessionName='" + sessionName + '\'' +
                ", procedureCall=" + procedureCall +
                '}';
        }
    }
}
