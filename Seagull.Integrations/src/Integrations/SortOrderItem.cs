/*
 * One sort key, serialized as two XML attributes; a new instance sorts by creation time,
 * ascending.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations {
    [Serializable]
    public class SortOrderItem {
        /// <summary>
        /// Neither property has a DefaultValue, so XmlSerializer always writes both.
        /// </summary>
        public SortOrderItem() {
            this.Field = SortOrderField.CreationTime;
            this.Direction = SortOrderDirection.Ascending;
        }

        [XmlAttribute]
        public SortOrderField Field {
            get;
            set;
        }

        [XmlAttribute]
        public SortOrderDirection Direction {
            get;
            set;
        }
    }
}
