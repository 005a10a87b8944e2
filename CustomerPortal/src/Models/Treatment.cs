/*
 * Model for one treatment in a selection list, holding catalog data plus display values derived on
 * each read. Amount and IsPriceVisible read App.Settings, and the translated texts read the
 * current UI culture, so both follow changes made after loading. Only the IsSelected setter raises
 * PropertyChanged, so the derived values do not announce their own changes.
 */
using CustomerPortal.Resources;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CustomerPortal.Models
{
    /// <summary>
    /// Treatment shown for selection; IsSelected notifies the list.
    /// </summary>
    public class Treatment : INotifyPropertyChanged
    {
        #region Virtual Properties

        public Guid Id { get; set; }
        public string Code { get; set; }
        public int CodeSort { get; set; }
        public string Description { get; set; }
        public string DescriptionTranslated => FetchDescriptionTranslated();
        /// <summary>
        /// A null list is allowed; the translated getters then fall back to Description.
        /// </summary>
        public List<TranslationItem> DescriptionTranslations { get; set; } = null;
        public string Remark { get; set; }
        public string RemarkTranslated => FetchRemarkTranslated();
        public List<TranslationItem> RemarkTranslations { get; set; } = null;
        public string Category { get; set; }
        public char IndicatorGender { get; set; }
        public char? IndicatorHairlength { get; set; } = null;
        public int Sequence { get; set; }
        /// <summary>
        /// Price in cents, e.g. 2450 shows as "24.50".
        /// </summary>
        public int Price { get; set; }
        /// <summary>
        /// For example, Price 2450 in a category equal to treatment_color, with PricesColorUpward
        /// on, gives label_from, a non-breaking space, then "24.50". N2 uses the current culture,
        /// so 123456 may show as "1,234.56" or "1.234,56". The non-breaking space keeps the prefix
        /// and the number together on one line.
        /// </summary>
        public string Amount
        {
            get
            {
                // Hidden when prices are off or the price is zero.
                if (App.Settings?.Prices == true && this.Price != 0)
                    return $"{ ((Category == AppResources.treatment_color && (App.Settings?.PricesColorUpward ?? false)) ? AppResources.label_from + "\u00A0" : "") }{(this.Price / 100.0).ToString("N2")}";
                else 
                    return null;
            }
        }
        public int Minutes { get; set; }
        public Treatment Promotion { get; set; } = null;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The event is raised on every set, even when the value does not change.
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Unlike Amount, this ignores a zero price, so a visible price slot may have a null
        /// Amount.
        /// </summary>
        public bool IsPriceVisible => App.Settings?.Prices ?? false;
        /// <summary>
        /// This also becomes true from the untranslated Remark, because RemarkTranslated falls back
        /// to it.
        /// </summary>
        public bool IsRemarkVisible => !string.IsNullOrWhiteSpace(RemarkTranslated);

        #endregion

        #region Backing fields

        private bool _isSelected = false;

        #endregion

        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string FetchDescriptionTranslated()
        {
            // Translations are keyed by upper-case two-letter language, e.g. "NL"; blank text
            // falls back to Description.
            var result = this.DescriptionTranslations?.Find(f => f.Language == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper())?.Description;
            if (string.IsNullOrWhiteSpace(result)) result = this.Description;
            return result;
        }

        private string FetchRemarkTranslated()
        {
            // Find returns the first entry whose language matches, so any later duplicates for
            // that language are ignored.
            var result = this.RemarkTranslations?.Find(f => f.Language == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper())?.Description;
            if (string.IsNullOrWhiteSpace(result)) return this.Remark;
            return result;
        }

        #endregion
    }
}
