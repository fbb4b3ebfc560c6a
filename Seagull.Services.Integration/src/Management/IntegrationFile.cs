/*
 * Plain data holder for a deployed integration file: its identity, description, source path,
 * checksum, interactive flag and context XML.
 */
using System;

using Seagull.Framework;
using Seagull.Services.Integration.Contracts;
using Seagull.Services.Integration.Contracts.Management;

namespace Seagull.Services.Integration.Management
{
    public class IntegrationFile
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string SourcePath { get; set; }
        public Guid GUID { get; set; }
        public string Checksum { get; set; }
        public bool IsInteractive { get; set; }
        public string ContextXml { get; set; }
    }
}
