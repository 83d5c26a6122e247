/*
 * Reads the stages of an opportunity process from an XML content node. GetStages filters the
 * descriptor's properties with an OpportunityStage instance. It then converts each matching
 * property's XmlNode into a StageInfo. Name, description, probability and ordinal each come from
 * node attributes resolved through GetResource.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Resources;
using System.Xml;

using Act.Framework.Opportunities;

namespace Vertical.Framework
{
    internal class OpportunityProcessDescriptor : BaseContentDescriptor
    {
        public OpportunityProcessDescriptor(XmlNode node, ResourceManager manager)
            : base(node,manager)
        { }

        protected override Type PropertyDescriptorType
        {
            get { return typeof(OpportunityProcessPropertyDescriptor); }
        }

        /// <summary>
        /// Only the first attribute is used to filter, so the array must hold at least one element;
        /// properties it rejects are dropped from the returned collection.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] a)
        {
            PropertyDescriptorCollection pdc = GetProperties();
            List<PropertyDescriptor> matches = new List<PropertyDescriptor>();
            foreach(PropertyDescriptor pd in pdc)
            {
                if (a[0].Match(pd))
                {
                    matches.Add(pd);
                }
            }

            return new PropertyDescriptorCollection(matches.ToArray());
        }

        public StageInfo[] GetStages()
        {
            // Stages come back in the order of the property collection, not sorted by ordinal.
            PropertyDescriptorCollection pdc = GetProperties(new Attribute[] { new OpportunityStage() });
            List<StageInfo> stages = new List<StageInfo>(pdc.Count);

            foreach (PropertyDescriptor pd in pdc)
            {
                stages.Add(this.CreateStage(pd));
            }

            return stages.ToArray();
        }

        private StageInfo CreateStage(PropertyDescriptor pd)
        {
            // Each attribute value is resolved through GetResource; probability and ordinal are
            // parsed from the resolved value's text, so "50" gives 50. A missing attribute or
            // non-numeric text throws.
            XmlNode node = (XmlNode)pd.GetValue(this);
            XmlAttributeCollection xac = node.Attributes;

            string stageName = (string)GetResource(xac["name"].Value);
            string desc = (string)GetResource(xac["description"].Value);
            int prob = int.Parse(GetResource(xac["probability"].Value).ToString());
            int ordinal = int.Parse(GetResource(xac["ordinal"].Value).ToString());

            return new StageInfo
            {
                Name = stageName,
                Description = desc,
                Probability = prob,
                Ordinal = ordinal
            };
        }
    }
}
