// The prefabs of the monthly plan's screens, built in code as the editor's prefab files held
// them: the calendar and its month pages, days and cards, a day's readings with their Edit and
// Replay rows, and the note input.
using UnityEngine;
using UnityEngine.UI;

public static partial class Stage
{
	static partial void SetCalendarPrefabs(StepDirector sd) {
		sd.vcalendarselector = Prefabs.calendarSelector;
		sd.vcreatemessage = Prefabs.createMessage;
	}
}

public static partial class Prefabs
{
	static Transform _calendarSelector, _createMessage, _messageInput, _resultMenu;

	/// <summary>
	/// The calendar: one page a month side by side, turned by drags and the arrows.
	/// </summary>
	public static Transform calendarSelector {
		get {
			return _calendarSelector ?? (_calendarSelector = Make.Prefab(() => {
				var go = Make.Obj("CalendarSelector", null, Vector3.zero, typeof(BoxCollider));
				go.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.01f);
				go.Add<HeaderFooterPanelAssistant>();
				go.Add<TouchSide>();
				var cs = go.Add<CalendarSelector>();
				cs.vcalendarpanel = CalendarPanel();
				cs.vcalendarhistoryhselector = CalendarHistory();
				return go;
			}));
		}
	}

	/// <summary>
	/// A month's page: the grid is the panel's mesh multiplied into lines, its title the month.
	/// </summary>
	static Transform CalendarPanel() {
		return Make.Prefab(() => {
			var go = Make.Quad("CalendarPanel", null, Vector3.zero, 1f, 1f, false);
			Make.Text("Title", go.transform, new Vector3(0, 0.4f, -0.01f), 0.08f);
			var select = Make.Obj("DaySelect", go.transform, Vector3.zero);
			Make.Obj("Sparkle", select.transform, Vector3.zero, typeof(ParticleSystem));
			go.Add<CalendarPanel>().vday = CalendarDay();
			return go;
		}).transform;
	}

	/// <summary>
	/// A day of the month: its date, and up to three cards for the readings on it.
	/// </summary>
	static Transform CalendarDay() {
		return Make.Prefab(() => {
			var go = Make.Obj("CalendarDay", null, Vector3.zero, typeof(BoxCollider));
			go.GetComponent<BoxCollider>().size = new Vector3(0.12f, 0.12f, 0.01f);
			Make.Text("Date", go.transform, new Vector3(0, 0.03f, -0.01f), 0.04f);
			var card = Make.Quad("CardCalendar", null, Vector3.zero, 1f, 1f, false);
			card.Add<CardCalendar>();
			go.Add<CalendarDay>().vcard = card.transform;
			return go;
		}).transform;
	}

	/// <summary>
	/// A day's readings under the calendar: rows with Edit and Replay.
	/// </summary>
	static Transform CalendarHistory() {
		return Make.Prefab(() => {
			var go = Make.Obj("CalendarHistoryHSelector", null, Vector3.zero, typeof(BoxCollider));
			go.GetComponent<BoxCollider>().size = new Vector3(4f, 6f, 0.01f);
			go.Add<CalendarFooterPanelAssistant>();
			Make.Obj("Born", go.transform, Vector3.zero);
			Make.Quad("MaskDown", go.transform, new Vector3(0, -6, -0.05f), 4, 0.5f, false);
			var hs = go.Add<CalendarHistoryHSelector>();
			hs.menu_name = "ResultMenu";
			hs.vcarendarinput = messageInput;
			return go;
		}).transform;
	}

	/// <summary>
	/// A reading's row: spread, time and note, with the Edit and Replay buttons.
	/// </summary>
	public static Transform resultMenu {
		get {
			return _resultMenu ?? (_resultMenu = Make.Prefab(() => {
				var go = Make.Quad("ResultMenu", null, Vector3.zero, 3.8f, 0.8f);
				Make.Text("Title", go.transform, new Vector3(0, 0.1f, -0.01f), 0.2f);
				Make.Text("Note", go.transform, new Vector3(0, -0.22f, -0.01f), 0.12f);
				var buttons = Make.Obj("Buttons", go.transform, Vector3.zero);
				Make.Text("Edit", buttons.transform, new Vector3(-0.8f, 0, -0.01f), 0.16f, "", 1f);
				Make.Text("Replay", buttons.transform, new Vector3(0.8f, 0, -0.01f), 0.16f, "", 1f);
				go.Add<HResultMenu>();
				return go;
			}));
		}
	}

	/// <summary>
	/// The note input: a text field with its placeholder, on a canvas.
	/// </summary>
	static Transform messageInput {
		get {
			return _messageInput ?? (_messageInput = Make.Prefab(() => {
				var go = Make.Obj("MessageInput", null, Vector3.zero, typeof(CanvasRenderer));
				var input = Make.Obj("InputField", go.transform, Vector3.zero, typeof(CanvasRenderer)).Add<InputField>();
				input.textComponent = Make.Obj("Text", input.transform, Vector3.zero).Add<Text>();
				input.placeholder = Make.Obj("Placeholder", input.transform, Vector3.zero).Add<Text>();
				go.Add<MessageInput>();
				return go;
			}));
		}
	}

	/// <summary>
	/// The step that asks for a note after a reading.
	/// </summary>
	public static Transform createMessage {
		get {
			return _createMessage ?? (_createMessage = Make.Prefab(() => {
				var go = Make.Obj("CreateMessage", null, Vector3.zero);
				go.Add<CreateMessage>().vmessageinput = messageInput;
				return go;
			}));
		}
	}
}
