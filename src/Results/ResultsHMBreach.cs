/*
 * Holds breach outputs: two lists of info records and a criterion value, plus the inherited
 * pass/fail state. Unlike the other result classes, its setters wrap a plain assignment in
 * DataEventPublisher.BeforeChange and AfterChange. Construction and ClearOutput empty both lists
 * in place and report each one through DataListModified. Visibility defers to an optional injected
 * predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;

namespace Quarovan.FlowSlide.Data.Results
{
    public class ResultsHMBreach : ResultsBase, IVisibleEnabled
    {
        private double criterium;
        /// <summary>
        /// Initialised at declaration, so both lists exist when the constructor's InitializeOutputs
        /// clears them.
        /// </summary>
        private List<HMBreachInfo> hmBreachInfos = new List<HMBreachInfo>();
        private List<HMBreachInfoFinal> hmBreachInfosMax = new List<HMBreachInfoFinal>();

        public ResultsHMBreach()
        {
            InitializeOutputs();
        }

        public List<HMBreachInfo> HMBreachInfos
        {
            get { return hmBreachInfos; }
            set
            {
                // Stores the given list itself, so a later ClearOutput empties that same instance,
                // and any other holder of it sees the change.
                DataEventPublisher.BeforeChange(this, x => x.HMBreachInfos);
                hmBreachInfos = value;
                DataEventPublisher.AfterChange(this, x => x.HMBreachInfos);
            }
        }

        [Translation("empty_text")]
        public List<HMBreachInfoFinal> HMBreachInfosMax
        {
            get { return hmBreachInfosMax; }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.HMBreachInfosMax);
                hmBreachInfosMax = value;
                DataEventPublisher.AfterChange(this, x => x.HMBreachInfosMax);
            }
        }

        [Format("F2")]
        public double Criterium
        {
            get
            {
                return criterium;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.Criterium);
                criterium = value;
                DataEventPublisher.AfterChange(this, x => x.Criterium);
            }
        }

        /// <summary>
        /// Not written to XML; when null, IsVisible shows every property.
        /// </summary>
        [XmlIgnore]
        public Func<string, bool> IsVisibleInjection { get; set; }

        /// <summary>
        /// Returns a new list of the records with a matching Id, empty when none match; changing it
        /// leaves HMBreachInfos untouched.
        /// </summary>
        public List<HMBreachInfo> GetHMBreachInfosById(int id)
        {
            return hmBreachInfos.Where(hm => hm.Id == id).ToList();
        }

        public override String ToString()
        {
            return LocalizationManager.GetTranslatedText(GetType(), "HMBreach");
        }

        public override void ClearOutput()
        {
            base.ClearOutput();
            InitializeOutputs();
        }

        public virtual bool IsVisible(string property)
        {
            bool isVisible = true;

            if (IsVisibleInjection != null)
            {
                isVisible = IsVisibleInjection.Invoke(property);
            }

            return isVisible;
        }

        public virtual bool IsEnabled(string property)
        {
            return true;
        }

        /// <summary>
        /// Clears the current lists in place and then signals each change explicitly, since
        /// List.Clear raises no notification itself.
        /// </summary>
        private void InitializeOutputs()
        {
            Criterium = 0.0;
            HMBreachInfos.Clear();
            DataEventPublisher.DataListModified(HMBreachInfos);
            HMBreachInfosMax.Clear();
            DataEventPublisher.DataListModified(HMBreachInfosMax);
        }
    }
}
