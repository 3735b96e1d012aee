/*
 * Holds one form set's descriptive fields as settable, unchecked strings; ToString joins the
 * display name, abbreviation, MCT and form set id into one line.
 */
namespace TTCleanStates.Model
{
    public class FormsetInfo
    {
        public string DisplayName { get; set; }
        public string TopicName { get; set; }
        public string Abbreviation { get; set; }
        public string FormsetId { get; set; }
        public string MCT { get; set; }
        public override string ToString()
        {
            return $"{DisplayName} ({Abbreviation}) with MCT {MCT} & FormSetId {FormsetId}.";
        }
    }
}
