/*
 * Describes a text-file connection: encoding, delimitation, separator, header flag, field counts
 * and widths. UpdateFieldSchema applies this to a TableDescriptor.
 */
using System.Collections.Generic;
using TorraTia.Model;
using System.Text;
using Seagull.Data.TextFileClient;
using System;

namespace TorraTia.Interfaces
{
    public interface ITextFileConnectionDescriptor: IFileBasedConnectionDescriptor, IDatabaseConnectionDescriptor, IEquatable<IDatabaseConnectionDescriptor>
    {      
        int CodePage { get; set; }
        /// <summary>
        /// CodePage and Encoder are both settable; nothing here ties one to the other.
        /// </summary>
        Encoding Encoder { get; set; }
        DelimitationType Delimitation { get; set; }
        char Separator { get; set; }
        string SeparatorString { get; set; }        
        bool FirstRecordIsHeader { get; set; }
        int FieldCount { get; set; }
        int DetectedFieldCount { get; set; }
        List<int> FieldWidth { get; set; }
        string ProviderParametersString { get; set; }
        bool UpdateFieldSchema(TableDescriptor table);
    }
}
