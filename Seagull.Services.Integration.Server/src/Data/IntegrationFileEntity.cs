/*
 * Entity Framework row type for the Integration_Files table: a store-generated numeric key, a
 * GUID, a name, a source path and the raw file bytes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seagull.Services.Integration.Server.Data
{
    [Table("Integration_Files")]
    public class IntegrationFileEntity
    {
        [Key]
        public long FileID { get; set; }

        public Guid GUID { get; set; }

        public string Name { get; set; }

        public string SourcePath { get; set; }

        /// <summary>
        /// MaxLength without a length lets the byte array map to the provider's maximum-size binary
        /// column.
        /// </summary>
        [MaxLength]
        public byte[] Contents { get; set; }

    }
}
