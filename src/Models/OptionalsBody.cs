/*
 * Detail row for an optional. The constructor normalizes empty codes to "-" and builds a Reference
 * text. It also sets IsRegular to "Regular" or to the creator's initials, depending on whether a
 * parent reference is present.
 */
using System;

namespace AppMobile.Models
{
	public class OptionalsBody
	{
		public int IdReference { get; set; }
		public string IdReferenceParent { get; set; }
		public string Names { get; set; }
		public string IsRegular { get; set; }
		public string CircuitCode { get; set; }
		public string CreatedBy { get; set; }
		public string CreatedByName { get; set; }
		public string CardCode { get; set; }
		public string Reference { get; set; }

		public OptionalsBody(int idReference, string idReferenceParent, string names, string circuitCode, string cratedBy, string cardCode, string createdByName)
		{
			this.IdReference = idReference;
			this.IdReferenceParent = idReferenceParent;
			this.Names = names;
			this.CircuitCode = "";
			this.CreatedBy = cratedBy;
			this.IsRegular = "";
			this.CreatedByName = createdByName;
			// Null and "" both become "-", so the row never shows a blank code.
			if (String.IsNullOrEmpty(circuitCode))
			{
				this.CircuitCode = "-";
			}
			else
			{
				this.CircuitCode = circuitCode;
			}
			if (String.IsNullOrEmpty(cardCode))
			{
				this.CardCode = "-";
			}
			else
			{
				this.CardCode = cardCode;
			}
			// This tests the stored property, which was just assigned from idReferenceParent.
			if (String.IsNullOrEmpty(IdReferenceParent))
			{
				this.Reference = IdReference.ToString();
				this.IsRegular = "Regular";
			}
			else
			{
				// Example: IdReference 12 with parent "7" gives "12\n(7)".
				this.Reference = IdReference + "\n(" + IdReferenceParent + ")";
				// Split() with no arguments splits on whitespace. Repeated spaces produce empty
				// entries, which the next check skips. A null createdByName throws here, but only
				// on this parent branch.
				foreach (string s in CreatedByName.Split())
				{
					if (!String.IsNullOrEmpty(s))
					{
						this.IsRegular = this.IsRegular + s[0];
					}
				}
				// The initials are reversed, so "alpha beta gamma" gives "abg" and then "gba".
				var charArray = this.IsRegular.ToCharArray();
				Array.Reverse(charArray);
				this.IsRegular = new string(charArray);
			}
		}
	}
}
