/*
 * Specializes BrandableDialogProvider to report DialogDescriptor as its descriptor type, passing
 * the XML document and resource manager unchanged to the base.
 */
using System;
using System.Resources;
using System.Xml;

namespace Vertical.Framework
{
    internal abstract class DialogProvider : BrandableDialogProvider
    {
        public DialogProvider(XmlDocument doc, ResourceManager manager)
            : base(doc, manager)
        {}

        protected override Type DescriptorType
        {
            get { return typeof(DialogDescriptor); }
        }
    }
}
