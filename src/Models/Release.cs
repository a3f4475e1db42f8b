/*
 * A JSON model of a release from the version lookup. MainForm uses buildId to request the download
 * and releaseFileName to name the saved ZIP. Each ReleaseDB entry links the release's build to one
 * database version, and repeats the program and database names and versions.
 */
using System;
using System.Collections.Generic;

namespace RalmeTra.Models
{
    public class Release
    {
        public int releaseId { get; set; }
        public int releaseTypeId { get; set; }
        public int buildId { get; set; }
        public string releaseName { get; set; }
        public string releaseFileName { get; set; }
        public int programVersion { get; set; }
        public int programId { get; set; }
        public string buildCheckSum { get; set; }
        public DateTime insertedDt { get; set; }
        public bool active { get; set; }
        public List<ReleaseDB> releaseDbs { get; set; }
    }

    public class ReleaseDB
    {
        public int databaseVersionBuildId { get; set; }
        public int buildId { get; set; }
        public int databaseVersionId { get; set; }
        public int databaseId { get; set; }
        public int databaseVersion { get; set; }
        //Build
        public int programId { get; set; }
        public int programVersion { get; set; }
        public string programName { get; set; }
        public string databaseName { get; set; }
        public DateTime insertedDt { get; set; }
    }
}
