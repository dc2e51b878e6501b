/*
 * Wraps any object as an entry a user can tick in a list. Setting Selected publishes before-change
 * and after-change events so listeners can react, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;

namespace Quarovan.FlowSlide.Data.IO
{
    public class SelectorItem
    {
        private bool selected;
        private object tag;

        [PropertyOrder(1, 1)]
        [XmlIgnore]
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, nameof(Selected));
                selected = value;
                DataEventPublisher.AfterChange(this, nameof(Selected));
            }
        }

        [PropertyOrder(1, 2)]
        [XmlIgnore]
        public string Id
        {
            // Null when no Tag is set; the importer matches this text against object names.
            get { return tag == null ? null : tag.ToString(); }
        }

        [Browsable(false)]
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }
}
