using System;
using System.Data.Common;
using System.Data.OleDb;
using TorraTia.DataAccess;
using Seagull.Data.Core;

namespace TorraTia.Model
{
    public class ExcelConnectionDescriptor : ACEorJetConnectionDescriptor
    {
        /// <summary>
        /// Is the ACE provider installed?
        /// </summary>
        private bool _aceProviderExists;

        /// <summary>
        /// accommodate the two providers of Excel
        /// </summary>
        protected const string ExtendedPropertiesValue = "Excel 12.0 Xml;HDR=YES;IMEX=1";
        protected const string LegacyExtendedPropertiesValue = "Excel 8.0;HDR=Yes;IMEX=1";


        //If the connection string does not have Extended Properties then add it to the
        //Builder using the ACE provider value, we need this to connect to Excel files.
        //Note: We need to preserve extended properties value if it already exists because 
        //a user can specify that the file holds data types in it's first column, or skip rows.
        public override string ConnectionString
        {
            get
            {
                // The getter adds Extended Properties when missing or blank, so reading the string
                // changes the builder.
                if (!Builder.ContainsKey("Extended Properties"))
                {
                    // The ACE value applies only when ACE is the preferred provider; otherwise the
                    // older Jet value is used, since 12.0 cannot read pre-2007 files.
                    Builder.Add("Extended Properties", _aceProviderExists ? ExtendedPropertiesValue : LegacyExtendedPropertiesValue);
                }
                else if (String.IsNullOrWhiteSpace(GetStringValue("Extended Properties")))
                {
                    Builder["Extended Properties"] = _aceProviderExists ? ExtendedPropertiesValue : LegacyExtendedPropertiesValue;
                }

                return base.ConnectionString;
            }
            set
            {
                if (base.ConnectionString == value)
                    return;

                base.ConnectionString = value;
            }
        }

        /// <summary>
        /// Make an extremely simple class whose only task is to parse the connection string into
        /// its component and accessible parts for the Wizard ... uninitialized SchemaProvider, and 
        /// I guess we should (re)compute the ConnectionType too 
        /// </summary>
        /// <param name="connectionString"></param>
        public ExcelConnectionDescriptor(string connectionString)
            : base(ConnectionType.Excel, connectionString)
        {

            SchemaProvider = new DbSchemaProviderOleDb(
                DbProviderFactories.GetFactory(ProviderFactoryName)
                , new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.Excel)));

            //Check for the existence of the provider - we cant use 12.0 for reading pre-2007 files
            _aceProviderExists = _preferredAceOrJetProvider == "Microsoft.ACE.OLEDB.12.0";

        }
    }
}
