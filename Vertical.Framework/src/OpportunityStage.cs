/*
 * Property filter that accepts only OpportunityProcessPropertyDescriptor properties named "Stage"
 * with type XmlElement; GetStages uses it to pick stage entries.
 */
using System;
using System.Xml;

namespace Vertical.Framework
{
    internal class OpportunityStage : FrameworkType
    {
        protected override Type aType
        {
            get { return typeof(XmlElement); }
        }

        public override bool Match(object obj)
        {
            OpportunityProcessPropertyDescriptor pd = obj as OpportunityProcessPropertyDescriptor;
            if (pd.PropertyType == typeof(XmlElement) && 
                pd.Name == "Stage")
                return true;

            return false;
        }
    }
}
