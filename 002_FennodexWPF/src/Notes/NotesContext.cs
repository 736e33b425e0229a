/*
 * View model for one room's notes. The constructor only copies room data; Initialize must run next
 * to create RoomNotes, read the current profile id, load the first page, hook CanExport
 * recalculation and subscribe to live note events. LoadPage, StoreNote and DeleteNote run
 * RoomNotes calls on pool threads through ExecuteAsyncWithUIResult and apply results on the
 * dispatcher thread, toggling the spinner flags around them. Live events arrive through OnNote,
 * are moved to the dispatcher and go through the same OnNoteCreated, OnNoteUpdated and
 * OnNoteDeleted handlers as local results.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using static Fennodex.UI.NativeMethods.GraphQL;

namespace Fennodex.WPF.Notes
{
	public class NotesContext : INotifyPropertyChanged
	{
		/// <summary>
		/// Page size passed to RoomNotes for the first load and later pages.
		/// </summary>
		private const int DefaultNotesCount = 10;

		private RoomNotes roomNotes;

		private Dispatcher dispatcher;
		private string profileId;
		private string activeNotesText;
		private string activeNoteId;
		private string roomId;
		private string roomHash;
		private string roomOwnerId;
		private bool showInputSpinner;
		private bool showContentSpinner;
		private ObservableCollection<NotesWrapper> notes;
		private bool showExportNotesError;
		/// <summary>
		/// Room feature flag only; CanExport also needs notes present and the current profile to be
		/// the room owner.
		/// </summary>
		private bool canExport;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler NewNoteCreated;
		public event EventHandler NewNoteReceived;

		public ObservableCollection<NotesWrapper> Notes
		{
			get => this.notes;
			set
			{
				this.notes = value;
				this.OnPropertyChanged("Notes");
			}
		}
		private void Notes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Example: feature allowed, 3 notes and ProfileId equal to RoomOwnerId gives true; any
			// one failing gives false. The auto setter raises nothing, so the notification is sent
			// here.
			this.CanExport = (this.canExport && this.notes.Count > 0 && this.ProfileId == this.RoomOwnerId);
			this.OnPropertyChanged("CanExport");
		}
		public bool CanExport
		{
			get;
			private set;
		}
		public bool ShowExportNotesError
		{
			get => this.showExportNotesError;
			set
			{
				this.showExportNotesError = value;
				this.OnPropertyChanged("ShowExportNotesError");
			}
		}
		public string RoomName { get; set; }
		public string RoomHash => this.roomHash;
		public string ProfileId
		{
			get => this.profileId;
			set
			{
				this.profileId = value;
				this.OnPropertyChanged("ProfileId");
			}
		}
		public string RoomOwnerId
		{
			get => this.roomOwnerId;
			set
			{
				this.roomOwnerId = value;
				this.OnPropertyChanged("RoomOwnerId");
			}
		}
		public string ActiveNoteText
		{
			get => this.activeNotesText;
			set
			{
				this.activeNotesText = value;
				this.OnPropertyChanged("ActiveNoteText");
				this.OnPropertyChanged("IsEditingNote");
			}
		}
		public string ActiveNoteId
		{
			get => this.activeNoteId;
			set
			{
				this.activeNoteId = value;
				this.OnPropertyChanged("ActiveNoteId");
				this.OnPropertyChanged("IsEditingNote");
			}
		}
		public bool IsEditingNote
		{
			// Needs both an id and text; an id with empty text counts as not editing.
			get { return !string.IsNullOrEmpty(this.ActiveNoteId) && !string.IsNullOrEmpty(this.ActiveNoteText); }
		}
		public bool OlderNotesAvailable
		{
			// Computed, so it is raised by hand after Initialize and after each loaded page.
			get { return this.roomNotes != null && this.roomNotes.HasNext(); }
		}
		public bool ShowInputSpinner
		{
			get => this.showInputSpinner;
			set
			{
				this.showInputSpinner = value;
				this.OnPropertyChanged("ShowInputSpinner");
			}
		}
		public bool ShowContentSpinner
		{
			get => this.showContentSpinner;
			set
			{
				this.showContentSpinner = value;
				this.OnPropertyChanged("ShowContentSpinner");
			}
		}
		/// <summary>
		/// Loads nothing; StoreNote and DeleteNote call roomNotes directly, so Initialize must run
		/// first.
		/// </summary>
		public NotesContext(Dispatcher dispatcher, WPF.Dashboard.Room room)
		{
			this.dispatcher = dispatcher; 
			this.roomId = room.Id;
			this.RoomName = room.Name;
			this.roomHash = room.Hash;
			this.roomOwnerId = room.OwnerId;
			canExport = room.Features.HasFeature(Fennodex.UI.NativeMethods.RESTApi.Feature.AllowRoomNotesDl);
		}

		~NotesContext()
		{
		}
		public void Initialize()
		{
			this.roomNotes = new RoomNotes(this.roomHash, this.roomId, NotesContext.DefaultNotesCount, null);
			// Set before LoadNotes because each NotesWrapper uses the profile id to decide
			// CanEdit.
			this.profileId = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetProfileId(), true);
			this.Notes = new ObservableCollection<NotesWrapper>(this.LoadNotes());
			// Attached after the collection is created since the Notes setter replaces it; the
			// direct call computes the initial CanExport.
			this.notes.CollectionChanged += Notes_CollectionChanged;
			Notes_CollectionChanged(null, null);
			this.OnPropertyChanged("OlderNotesAvailable");
			// Subscribed last, after the first page is in the collection.
			this.roomNotes.Subscribe(this.OnNote);
		}
		public void LoadPage()
		{
			// Returns quietly before Initialize or when no older page remains.
			if (this.roomNotes == null || !this.roomNotes.HasNext())
			{
				return;
			}
			this.ShowContentSpinner = true;
			// The failure handler runs on the pool thread, so the spinner reset goes through the
			// dispatcher.
			this.ExecuteAsyncWithUIResult(
				() => this.roomNotes.LoadPage(),
				this.OnNotesLoaded,
				ex =>
				{
					Logger.Error("Error loading notes: {0}", ex);
					this.dispatcher.BeginInvoke(new Action(() => this.ShowContentSpinner = false));
				});
		}
		private void ExecuteAsyncWithUIResult<T>(Func<T> call, Action<T> onSuccess, Action<Exception> onFailure)
		{
			// The call runs on the thread pool and onSuccess is posted to the dispatcher.
			// onFailure runs on the pool thread itself, and exceptions thrown inside onSuccess are
			// not caught here.
			Task.Run(() =>
			{
				try
				{
					T result = call();


						this.dispatcher.BeginInvoke(new Action(() =>
						{
							onSuccess(result);
						}));

				}
				catch (Exception ex)
				{
					onFailure(ex);
				}
			});
		}
		public void StoreNote()
		{
			if (string.IsNullOrWhiteSpace(this.ActiveNoteText))
			{
				return;
			}
			this.ShowInputSpinner = true;
			// A blank ActiveNoteId means a new note; otherwise the existing note is updated.
			if (string.IsNullOrWhiteSpace(this.ActiveNoteId))
			{
				// The lambda reads ActiveNoteText when it runs on the pool thread, not at this
				// call.
				this.ExecuteAsyncWithUIResult(
					() => this.roomNotes.NewNote(this.ActiveNoteText),
					this.OnNoteCreated,
					ex =>
					{
						Logger.Error("Error creating note: {0}", ex);
						this.dispatcher.BeginInvoke(new Action(() => this.ShowInputSpinner = false));
					});
				return;
			}
			this.ExecuteAsyncWithUIResult(
				() => this.roomNotes.UpdateNote(this.ActiveNoteId, this.ActiveNoteText),
				this.OnNoteUpdated,
				ex =>
				{
					// A failed update keeps the edit state so it can be retried. This runs on the pool thread.
					Logger.Error("Error updating note: {0}", ex);
					this.dispatcher.BeginInvoke(new Action(() => this.ShowInputSpinner = false));
				});

		}
		public void DeleteNote(string id)
		{
			if (string.IsNullOrWhiteSpace(id))
			{
				// Whitespace ids are rejected with the same exception as null.
				throw new ArgumentNullException("id");
			}
			this.ShowContentSpinner = true;
			this.ExecuteAsyncWithUIResult(
				() => this.roomNotes.DeleteNote(id),
				this.OnNoteDeleted,
				ex =>
				{
					Logger.Error("Error deleting note: {0}", ex);
					this.dispatcher.BeginInvoke(new Action(() => this.ShowContentSpinner = false));
				});
		}
		private IEnumerable<NotesWrapper> LoadNotes()
		{
			// The first page is sorted oldest first by createdAt.
			return (from n in this.roomNotes.LoadPage()
					orderby n.createdAt
					select n into note
					select new NotesWrapper(note, this.profileId));
		}
		private void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
		/// <summary>
		/// This handles both the local create result and live New events. The draft text is cleared
		/// and the edited note's id only for the current profile's own notes, so a remote note
		/// keeps the local draft.
		/// </summary>
		private void OnNoteCreated(NoteEntry note)
		{
			this.notes.Add(new NotesWrapper(note, this.profileId));
			if (note.profileId == this.profileId)
			{
				this.ActiveNoteId = string.Empty;
				this.ActiveNoteText = string.Empty;
			}
			this.ShowInputSpinner = false;
			if (this.NewNoteCreated != null)
			{
				this.NewNoteCreated(null, null);
			}
		}
		private void OnNoteUpdated(NoteEntry note)
		{
			// Linear search by id. Replacing the slot makes the collection raise a Replace change;
			// an unknown id adds nothing.
			for (int i = 0; i < this.notes.Count; i++)
			{
				if (this.notes[i].Note.id == note.id)
				{
					this.notes[i] = new NotesWrapper(note, this.profileId);
					break;
				}
			}
			if (note.profileId == this.profileId)
			{
				this.ActiveNoteId = string.Empty;
				this.ActiveNoteText = string.Empty;
			}
			this.ShowInputSpinner = false;
		}
		private void OnNoteDeleted(NoteEntry note)
		{
			// Removes only a note found by id with a non-blank id; the spinner is reset either
			// way.
			NotesWrapper item = this.notes.FirstOrDefault((NotesWrapper n) => n.Note.id == note.id);
			if (item != null && !string.IsNullOrWhiteSpace(item.Note.id))
			{
				this.notes.Remove(item);
			}
			this.ShowContentSpinner = false;
		}
		private void OnNotesLoaded(NoteEntry[] notes)
		{
			foreach (NoteEntry newnote in notes)
			{
				// Each note goes to index 0, so a page [A, B] ends up as [B, A, ...], above the
				// notes already shown.
				this.Notes.Insert(0, new NotesWrapper(newnote, this.profileId));
			}
			this.ShowContentSpinner = false;
			this.OnPropertyChanged("OlderNotesAvailable");
		}
		private void OnNote(NoteEntry? note, RoomNotes.NoteType type)
		{
			// Live callbacks may come from another thread; the call is re-posted to the dispatcher
			// and this one returns.
			if (!this.dispatcher.CheckAccess())
			{
				this.dispatcher.BeginInvoke(new Action(() => this.OnNote(note, type)));
				return;
			}
			switch (type)
			{
				case RoomNotes.NoteType.New:
					if (note.HasValue)
					{
						this.OnNoteCreated(note.Value);
						if (this.NewNoteReceived != null)
						{
							this.NewNoteReceived(null, null);
						}
					}
					return;
				case RoomNotes.NoteType.Updated:
					if (note.HasValue)
					{
						// An Updated event with a deletedAt other than the default is handled as a
						// deletion.
						if (note?.deletedAt != default(DateTime))
						{
							this.OnNoteDeleted(note.Value);
							return;
						}
						this.OnNoteUpdated(note.Value);
						return;
					}
					return;
				case RoomNotes.NoteType.Unknown:
					break;
			}
			// Reached only for Unknown or any other type; New and Updated return before this.
			Logger.Warn("Unknown room note type received from remote endpoint.", new object[0]);
		}
	}
}
