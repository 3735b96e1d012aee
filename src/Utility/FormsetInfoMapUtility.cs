using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using TTCleanStates.Model;

namespace TTCleanStates.Utility
{
    /// <summary>
    /// Reads the state formsets from FormsetInfoMap.xml, which is copied beside the exe.
    /// </summary>
    public static class FormsetInfoMapUtility
    {
        /// <summary>
        /// The "Select..." placeholder first, then the edition's formsets; each Formset element
        /// holds the state's MCT for the personal and for the business edition.
        /// </summary>
        public static ObservableCollection<FormsetInfo> GetFormsetInfoList(bool isBiz)
        {
            var formsetInfoList = new ObservableCollection<FormsetInfo> { new FormsetInfo { DisplayName = "Select..." } };
            XmlDocument formsetInfoMap = new XmlDocument();
            formsetInfoMap.Load(Path.Combine(Helpers.ApplicationDirectory, "FormsetInfoMap.xml"));
            foreach (XmlElement formset in formsetInfoMap.DocumentElement.SelectNodes("Formset"))
            {
                formsetInfoList.Add(new FormsetInfo
                {
                    DisplayName = formset.GetAttribute("DisplayName"),
                    Abbreviation = formset.GetAttribute("Abbreviation"),
                    MCT = formset.GetAttribute(isBiz ? "BusinessMCT" : "PersonalMCT"),
                    FormsetId = formset.GetAttribute("FormsetId")
                });
            }
            return formsetInfoList;
        }
    }
}
