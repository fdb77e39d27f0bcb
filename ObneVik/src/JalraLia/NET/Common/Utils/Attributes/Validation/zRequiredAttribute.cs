/*
 * An attribute on a property that carries the error text and description to show when the value is
 * missing, either as numeric string ids or as msgID names.
 */
using System;
using JalraLia.NET.Common.Localization;

namespace JalraLia.NET.Common.Utils.Attributes.Validation
{
    /// <summary>Marks a value a page cannot go on without, with the ids of its error text and description.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class zRequiredAttribute : Attribute
    {
        public zRequiredAttribute(int errorTextId, int errorDescriptionId)
        {
            ErrorTextId = errorTextId;
            ErrorDescriptionId = errorDescriptionId;
        }

        public zRequiredAttribute(DTLocalization.msgID errorText, DTLocalization.msgID errorDescription)
        {
            ErrorText = errorText;
            ErrorDescription = errorDescription;
        }

        public int ErrorTextId { get; private set; }

        public int ErrorDescriptionId { get; private set; }

        /// <summary>
        /// This is null unless the msgID constructor was used, and the numeric ids then stay 0,
        /// which Localizable shows as no text.
        /// </summary>
        public DTLocalization.msgID? ErrorText { get; private set; }

        public DTLocalization.msgID? ErrorDescription { get; private set; }
    }
}
