using System;
using System.Collections.Generic;
using System.IO;
using com.bravoza.pro.api.impl;
using proarmiapi.Api;
using log4net;
using System.Reflection;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// This class represents an PRO server instance to which it connections (<see cref="createConnection"/>).
    /// Once a connection is open, <see cref="scheduleJob(JobConfig)"/> can be used to schedule a new job or 
    /// <see cref="getCurrentJobs"/> to obtain existing jobs.
    /// </summary>
    public class Server
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ServiceProvider serviceProvider;
        private JobMessageHandler jobMessageHandler;

        /// <summary>
        /// Create a <see cref="Server"/> instance by connecting to a remote PRO server using the credentials specified in the serverConfig.
        /// </summary>
        /// <param name="config">a <see cref="ServerConfig"/> settings to use for connecting to a PRO server.</param>
        /// <exception cref="RuntimeException">thrown in case there are any errors when connecting to the PRO server.</exception>
        public static Server createConnection(ServerConfig config)
        {
            // Declared outside try so the catch can close a partly opened connection.
            ServiceProvider serviceProvider = null;
            JobMessageHandler jobMessageHandler = null;

            try
            {
                serviceProvider = new ServiceProvider(config);
                jobMessageHandler = new JobMessageHandler(serviceProvider);
                // The handler must exist before opening, as the connection delivers messages to
                // it.
                serviceProvider.openConnection(jobMessageHandler);
                return new Server(serviceProvider, jobMessageHandler);
            }
            catch (Exception e)
            {
                if (serviceProvider != null)
                {
                    // jobMessageHandler may still be null here if its constructor threw.
                    serviceProvider.closeConnection(jobMessageHandler);
                }
                throw new RuntimeException("Could not initialize connection using configuration " + config, e);
            }
        }

        private Server(ServiceProvider sp, JobMessageHandler msgHandler)
        {
            serviceProvider = sp;
            jobMessageHandler = msgHandler;
        }

        /// <summary>
        /// Closes the connection to the PRO server.
        /// </summary>
        public void closeConnection()
        {
            serviceProvider.closeConnection(jobMessageHandler);
        }

        /// <summary>
        /// Return a list of jobs know by the PRO server at this moment. Each job can be interrogated about its status and other parameters.
        /// </summary>
        /// <returns>a list of jobs currently controlled by this server.</returns>
        public Job[] getCurrentJobs()
        {
            IList<SessionInfo> tmpJobList = serviceProvider.RetrieveSessionList();

            // Listed jobs get no interactor; each must be given one to receive messages.
            Job[] jobList = new Job[tmpJobList.Count];
            int j = 0;
            foreach (SessionInfo sessionInfo in tmpJobList)
            {
                jobList[j] = new Job(sessionInfo, serviceProvider, jobMessageHandler);
                j++;
            }

            return jobList;
        }

        /// <summary>
        /// Schedules a job at the remote PRO server. If a procedure call is passed (in the jobConfig), it will be sent for execution immediately.
        /// If a JobInteractor is passed, this will be used to communicate with the job.
        /// </summary>
        /// <param name="jobConfig">configuration of the job</param>
        /// <param name="jobInteractor">object that allows sending procedure calls to a job</param>
        /// <returns>the <see cref="Job"/> instance representing the running or scheduled job.</returns>
        /// <exception cref="RuntimeException">thrown when an error occurred while scheduling a job at the backend.</exception>
        public Job scheduleJob(JobConfig jobConfig)
        {
            // A temporary interactor is needed to send the main procedure; it is detached
            // afterwards so the returned job holds no listener.
            JobInteractor jobInteractor = new JobInteractor();
            Job job = scheduleJob(jobConfig, jobInteractor);
            job.JobInteractor = null;

            return job;
        }

        public Job scheduleJob(JobConfig jobConfig, JobInteractor jobInteractor)
        {
            jobInteractor.ServiceProvider = this.serviceProvider;
            jobInteractor.JobMessageHandler = this.jobMessageHandler;
            // Creating the session is outside the try, so if it fails there is no session to
            // delete.
            jobInteractor.PROSession = this.serviceProvider.createSession(jobConfig);
            try
            {
                // Registering before sending the main procedure means its acknowledgement,
                // reference 1, cannot be missed.
                jobInteractor.registerForMessages();
                // first we need to send the session the main task
                jobInteractor.sendProcedureCall(jobConfig.ProcedureCall, false, false, jobConfig.Timeout);
                // The main procedure is queued non-live before the session starts so it is the
                // first thing the job runs.
                serviceProvider.startSession(jobInteractor.PROSession, jobConfig);
                return new Job(jobInteractor);
            }
            catch (Exception e)
            {
                logger.Error("scheduleJob: ", e);
                // clean up
                jobInteractor.unregisterForMessages();
                // On any failure after creation the session is removed so no half-scheduled job
                // stays on the server.
                serviceProvider.deleteSession(jobInteractor.PROSession);

                throw new RuntimeException("Error while scheduling job", e);
            }
        }

        #region Handling files

        /// <summary>
        /// Uploads a known local file to the storage location so that an BRAVOZA script executing in a job will be able to access it.
        /// </summary>
        /// <param name="localPath">the location of the file to upload</param>
        /// <param name="storagePath">the storage location where to put the file (file will not be overwritten if it already exists)</param>
        /// <exception cref="RuntimeException">thrown if the file cannot be uploaded or the file below to the specified path</exception>
        public void uploadLocalFileToStorage(String localPath, String storagePath)
        {
            // A directory makes File.Exists false, so a directory path fails here with "does not
            // exist" rather than at the next check.
            if (!File.Exists(localPath))
            {
                throw new RuntimeException("File " + localPath + " does not exist");
            }
            if (Directory.Exists(localPath))
            {
                throw new RuntimeException(localPath + " is a directory");
            }
            if (storagePath == null || storagePath.Equals(""))
            {
                throw new RuntimeException("Storage path cannot be empty");
            }

            // The path is split on the local directory separator, so on Windows "data\in.csv"
            // gives directory ["data"] and file "in.csv".
            String[] storagePathArray = splitPath(storagePath);

            String storageFilename = getFilename(storagePathArray);
            String[] storageDirPath = getPath(storagePathArray);

            serviceProvider.uploadFile(localPath, storageDirPath, storageFilename);
        }

        /// <summary>
        /// Downloads a file from storage.
        /// </summary>
        /// <param name="storagePath">A path in the storage to which the file will be downloaded previously.</param>
        /// <param name="localPath">The local path where the file will end up.</param>
        /// <exception cref="RuntimeException">Something prevented us from downloading the file (it does not exist, does not have permissions, path issues).</exception>
        public void downloadStorageFileToLocalFile(String storagePath, String localPath)
        {
            if (storagePath == null || storagePath.Equals(""))
            {
                throw new RuntimeException("Storage path cannot be empty");
            }

            String[] storagePathArray = splitPath(storagePath);

            String storageFilename = getFilename(storagePathArray);
            String[] storageDirPath = getPath(storagePathArray);

            // Checked before touching the local path so a missing remote file leaves local files
            // untouched.
            if (!serviceProvider.fileDownloadable(storageDirPath, storageFilename))
            {
                throw new RuntimeException("File at storage path '" + storagePath + "' not found or not accessible");
            }

            // Check if it's an already existing directory or file (we can overwrite files but not directories)
            bool isLocalDir = false;
            try
            {
                // A path whose parent directory is missing throws DirectoryNotFoundException,
                // which is not caught here.
                isLocalDir = File.GetAttributes(localPath).HasFlag(FileAttributes.Directory);
            }
            catch (FileNotFoundException) { }

            if (!isLocalDir)
            { // If it's a file/new, check file creation, then delete
                try
                {
                    // Probes writability by creating and deleting the file; an existing file at
                    // localPath is deleted by this probe.
                    File.Create(localPath).Close();
                    File.Delete(localPath);
                }
                catch (IOException e)
                {
                    throw new RuntimeException("Could not write to file " + localPath, e);
                }
            }

            string localPathConf = localPath;
            if (isLocalDir)
            {
                // For a directory the storage file name is kept, e.g. "out" plus "res.csv" gives
                // "out\res.csv" on Windows.
                localPathConf = localPath + System.IO.Path.DirectorySeparatorChar + storageFilename;
            }

            // Download
            serviceProvider.downloadFile(storageDirPath, storageFilename, localPathConf);
        }

        /// <summary>
        /// Deletes a file from storage.
        /// </summary>
        /// <param name="storagePath">a path in the storage for the file to delete.</param>
        /// <exception cref="RuntimeException">thrown if the file could not be deleted.</exception>
        public void deleteFileFromStorage(String storagePath)
        {
            if (storagePath == null || storagePath.Equals(""))
            {
                throw new RuntimeException("Storage path cannot be empty");
            }

            String[] storagePathArray = splitPath(storagePath);

            String storageFilename = getFilename(storagePathArray);
            String[] storageDirPath = getPath(storagePathArray);

            serviceProvider.deleteFile(storageDirPath, storageFilename);
        }

        private static String[] splitPath(String storagePath)
        {
            return storagePath.Split(System.IO.Path.DirectorySeparatorChar);
        }

        private static String[] getPath(String[] storagePathArray)
        {
            // A path without separators gives an empty directory array and the whole string as the
            // file name.
            int lenReal = storagePathArray.Length - 1; // asuming the last entry is where a file goes.

            String[] path = new String[lenReal];
            if (lenReal > 0)
            {
                Array.Copy(storagePathArray, path, lenReal);
            }
            return path;
        }

        private static String getFilename(String[] storagePathArray)
        {
            return storagePathArray[storagePathArray.Length - 1];
        }

        #endregion // handling files
    }
}
