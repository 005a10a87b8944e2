/*
 * An observable list of treatments under one category label, so bound views update as treatments
 * are added or removed.
 */
using System.Collections.ObjectModel;

namespace CustomerPortal.Models
{
    public class TreatmentGroup : ObservableCollection<Treatment>
    {
        public string Category { get; set; }

        public TreatmentGroup(string category)
        {
            this.Category = category;
        }
    }
}
