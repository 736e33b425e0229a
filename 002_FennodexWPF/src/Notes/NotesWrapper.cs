/*
 * Wraps a NoteEntry for binding. CanEdit is computed once at construction by a case-insensitive
 * compare of the viewer's profile id with the note's profileId, and replacing Note later does not
 * recompute it.
 */
using System;
using System.ComponentModel;
using static Fennodex.UI.NativeMethods.GraphQL;

namespace Fennodex.WPF.Notes
{
	public class NotesWrapper : INotifyPropertyChanged
	{
		private NoteEntry note;

		public NotesWrapper(NoteEntry note, string ownerProfileId)
		{
			this.Note = note;
			this.CanEdit = string.Equals(ownerProfileId, this.note.profileId, StringComparison.OrdinalIgnoreCase);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public NoteEntry Note
		{
			get => this.note;
			set
			{
				this.note = value;
				this.OnPropertyChanged("Note");
				this.OnPropertyChanged("NoteWasEdited");
			}
		}

		public bool CanEdit { get;  set; }
		/// <summary>
		/// Example: updatedAt of MinValue or equal to createdAt gives false; any other updatedAt
		/// gives true.
		/// </summary>
		public bool NoteWasEdited => this.Note.updatedAt != DateTime.MinValue && this.Note.updatedAt != this.Note.createdAt;

		private void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
