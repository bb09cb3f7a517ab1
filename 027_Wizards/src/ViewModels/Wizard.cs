/*
 * Maps a wizard tree from XML. Each Wizard reads its attributes and its nested Wizard, Select and
 * TemplateFile elements by the names in XNamesCWC. After deserialization, Initialize on the root
 * folds each child's Select group into that child's Wizards. It links Children and Parent for the
 * check-state logic of CustomViewModelBase and enables children by minimum version, then recurses.
 * GetSelectedWizards walks down the tree and GetAllAncestors walks up. The display properties pass
 * raw attribute values through a translation lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using System.Reflection;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Wizards.ViewModels
{
    [Serializable]
    public class Wizard : CustomViewModelBase
    {
        [XmlAttribute(XNamesCWC.Id)]
        public string id;

        [XmlAttribute(XNamesCWC.Desc)]
        public string desc;

        [XmlAttribute(XNamesCWC.Name)]
        public string name;

        [XmlAttribute(XNamesCWC.Import)]
        public bool import;

        [XmlElement(XNamesCWC.TemplateFile)]
        public List<Template> TemplateFiles { get; set; }

        [XmlElement(XNamesCWC.Wizard)]
        public List<Wizard> Wizards { get; set; }

        [XmlElement(XNamesCWC.Select)]
        public Select SelectList { get; set; }

        [XmlAttribute(XNamesCWC.Refer)]
        public string refer;

        [XmlAttribute(XNamesCWC.MinEnetVersion)]
        public string minEnetVersion;

        [XmlAttribute(XNamesCWC.WzdFile)]
        public string wzd_file;

        [XmlAttribute(XNamesCWC.Action)]
        public string action;

        [XmlIgnore]
        public string Action
        {
            get {
                return action;
            }
        }

        [XmlIgnore]
        public string WzdFile
        {
            get {
                // Plain string concatenation; no separator is added between folder and file name.
                return Constants.WizardsFolderPath + wzd_file;
            }
        }


        [XmlIgnore]
        public string Desc
        {
            get
            {
                // The raw desc attribute is used as the lookup key.
                return UITextLookupConverter.Traduccion(desc);
            }
        }

        public string MinEnetVersion
        {
            get
            {
                // Translated prefix text followed by the raw version attribute string.
                return UITextLookupConverter.Traduccion("MinVersRequiredOfeNETtool") + " " + minEnetVersion;
            }
        }

        public void Initialize()
        {
            // The version of the running entry assembly, compared against each child's
            // min_enet_version.
            Version EnetCurrentVersion = new Version(Assembly.GetEntryAssembly().GetName().Version.ToString());
            foreach (Wizard wizard in Wizards)
            {
                if(wizard.SelectList != null)
                {
                    // A child's Select entries are appended to that child's Wizards before the
                    // child is initialized, so they become its Children and share its
                    // sibling-exclusive selection.
                    for (int j = 0; j < wizard.SelectList.WizardChildren.Count(); j++)
                    {
                        wizard.Wizards.Add(wizard.SelectList.WizardChildren.ElementAt(j));
                    }
                }
            }            
            // Children is a new list, so later changes to Wizards are not reflected in it.
            Children = Wizards.Cast<ISelectable>().ToList();
            Children.ForEach(gr => gr.Parent = this);

            foreach (Wizard wizard in Wizards)
            {
                // With no min_enet_version the comparison stays 0, so the child is enabled.
                int minVersionComparison = 0;
                if(wizard.minEnetVersion != null)
                {
                    // A malformed string makes the Version constructor throw.
                    Version WizardMinVersion = new Version(wizard.minEnetVersion);
                    minVersionComparison = WizardMinVersion.CompareTo(EnetCurrentVersion);
                }                
                wizard.IsEnabled = minVersionComparison <= 0;  
            }

            // Recursion comes after linking, so every level is folded and version-checked in turn.
            Wizards.ForEach(gr => gr.Initialize());
        }

        /// <summary>
        /// Groups wizards under a Select element; Initialize folds these children into the owning
        /// wizard's Wizards.
        /// </summary>
        public class Select
        {
            [XmlElement(XNamesCWC.Wizard)]
            public List<Wizard> WizardChildren { get; set; }
        }        

        /// <summary>
        /// One TemplateFile entry. Unlike Wizard.import, import is kept as a string here and is
        /// shown through translation.
        /// </summary>
        public class Template : CustomViewModelBase
        {
            [XmlAttribute(XNamesCWC.Id)]
            public string id;

            [XmlAttribute(XNamesCWC.Name)]
            public string name;

            [XmlAttribute(XNamesCWC.Import)]
            public string import;

            [XmlAttribute(XNamesCWC.Template)]
            public string template;

            [XmlIgnore]
            public string Name
            {
                get
                {
                    return UITextLookupConverter.Traduccion(name);
                }
            }
            [XmlIgnore]
            public IED iedTemplate { get; set; }
            [XmlIgnore]
            public IED iedNewProfile { get; set; }
            [XmlIgnore]
            public string Import
            {
                get
                {
                    return UITextLookupConverter.Traduccion(import);
                }
            }
        }

        /// <summary>
        /// Depth-first. Yields children that are true, and descends into any child that is not
        /// false. A mixed (null) node is not returned itself, but its selected descendants are.
        /// Example: A is null with child B true, which yields B only.
        /// </summary>
        public IEnumerable<Wizard> GetSelectedWizards()
        {
            foreach (var wizard in Wizards)
            {
                if (wizard.IsSelected == true)
                    yield return wizard;

                if (wizard.IsSelected != false)
                {
                    foreach (var descendant in wizard.GetSelectedWizards())
                        yield return descendant;
                }
            }
        }

        /// <summary>
        /// Yields the nearest parent first, then on up to the root. It stops at the first Parent
        /// that is not a Wizard.
        /// </summary>
        public IEnumerable<Wizard> GetAllAncestors()
        {
            var parent = this.Parent as Wizard;

            if (parent != null)
            {
                yield return parent;

                foreach (var ancestor in parent.GetAllAncestors())
                    yield return ancestor;
            }
        }        

        [XmlIgnore]
        public Wizard SelectedWizard { get; set; }
    }
}
