/*
 * Shows the current account's work requests and declarations as two lists, and opens the screens
 * for a callback question, a new request or a new declaration. Views are looked up once in
 * OnCreateView. OnResume attaches the button clicks and account events, and OnPause detaches the
 * same set, so the handlers live only while the fragment is resumed. Any added or changed request
 * or declaration, and any account switch, rebuilds both lists through UpdateGui. When the account
 * switches while the fragment is resumed, the subscriptions move from the old account to the new
 * one, so OnPause later detaches from the account that is actually current.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
	/// <summary>
	/// Обратная связь: вопросы оператору, заявки на работы и заявления
	/// </summary>
	public class FragmentRequestAndCallback : Android.Support.V4.App.Fragment
	{
		View buttonCallback;
		View buttonNewRequest;
		View buttonNewDeclaration;
		ListView listRequests;
		ListView listDeclarations;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_request_callback, container, false);

			buttonCallback = view.FindViewById(Resource.Id.buttonCallback);
			buttonNewRequest = view.FindViewById(Resource.Id.buttonNewRequest);
			buttonNewDeclaration = view.FindViewById(Resource.Id.buttonNewDeclaration);
			listRequests = view.FindViewById<ListView>(Resource.Id.listRequests);
			listDeclarations = view.FindViewById<ListView>(Resource.Id.listDeclarations);
			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			buttonCallback.Click += ButtonCallback_Click;
			buttonNewRequest.Click += ButtonNewRequest_Click;
			buttonNewDeclaration.Click += ButtonNewDeclaration_Click;
			// Add and change events share one handler because both just rebuild the whole list.
			AppLk.AccountManager.CurrentAccount.OnRequestAdd += OnRequestChange;
			AppLk.AccountManager.CurrentAccount.OnRequestChange += OnRequestChange;
			AppLk.AccountManager.CurrentAccount.OnDeclarationAdd += OnDeclarationChange;
			AppLk.AccountManager.CurrentAccount.OnDeclarationChange += OnDeclarationChange;
			// This subscription keeps the per-account subscriptions above pointing at the current
			// account. Without it, changes on a switched-to account would not refresh the lists.
			AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
			UpdateGui();
		}

		public override void OnPause()
		{
			base.OnPause();
			buttonCallback.Click -= ButtonCallback_Click;
			buttonNewRequest.Click -= ButtonNewRequest_Click;
			buttonNewDeclaration.Click -= ButtonNewDeclaration_Click;
			// Detaching from CurrentAccount works because AccountManager_OnAccountChange has
			// already moved the subscriptions to whichever account is current now.
			AppLk.AccountManager.CurrentAccount.OnRequestAdd -= OnRequestChange;
			AppLk.AccountManager.CurrentAccount.OnRequestChange -= OnRequestChange;
			AppLk.AccountManager.CurrentAccount.OnDeclarationAdd -= OnDeclarationChange;
			AppLk.AccountManager.CurrentAccount.OnDeclarationChange -= OnDeclarationChange;
			AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
		}

		/// <summary>
		/// Runs only while the fragment is resumed. It moves the four event subscriptions from
		/// oldAcc to newAcc and then redraws for the new account.
		/// </summary>
		void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
		{
			oldAcc.OnRequestAdd -= OnRequestChange;
			oldAcc.OnRequestChange -= OnRequestChange;
			oldAcc.OnDeclarationAdd -= OnDeclarationChange;
			oldAcc.OnDeclarationChange -= OnDeclarationChange;

			newAcc.OnRequestAdd += OnRequestChange;
			newAcc.OnRequestChange += OnRequestChange;
			newAcc.OnDeclarationAdd += OnDeclarationChange;
			newAcc.OnDeclarationChange += OnDeclarationChange;
			UpdateGui();
		}

		void OnRequestChange(RequestInfo request)
		{
			UpdateGui();
		}

		void OnDeclarationChange(DeclarationInfo declaration)
		{
			UpdateGui();
		}

		/// <summary>
		/// Списки заявок и заявлений аккаунта: дата и состояние, вид работ или адресат, описание и документы
		/// </summary>
		void UpdateGui()
		{
			// New adapters are built on every call instead of updating the existing ones, so each
			// refresh replaces the whole list contents.
			var requests = new FieldInfoAdapter(Activity, Resource.Layout.fieldInfoTag);
			foreach (var ri in AppLk.AccountManager.CurrentAccount.GetListRequests())
			{
				// The title is the month date formatted as day.month.year followed by the status
				// text. The body is the work type, a colon, and the description.
				requests.Add(new FieldInfoItem(ri.Month.ToString("dd.MM.yyyy") + " " + RequestHelper.RequestStatusToString(ri.Status)
					, RequestHelper.RequestTypeToString(ri.Type) + ": " + ri.Description));
			}
			listRequests.Adapter = requests;

			var declarations = new FieldInfoAdapter(Activity, Resource.Layout.fieldInfoTag);
			foreach (var di in AppLk.AccountManager.CurrentAccount.GetListDeclarations())
			{
				var text = di.Whom + ": " + di.Text;
				// Each attached document adds one line of document type and file name under the
				// declaration text, so a declaration with two documents shows three lines.
				foreach (var document in di.GetListDocuments())
					text += "\n" + DeclarationHelper.DocumentTypeToString(document.Type) + ": " + document.GetStringFileName();
				declarations.Add(new FieldInfoItem(di.Month.ToString("dd.MM.yyyy") + " " + DeclarationHelper.DeclarationStatusToString(di.Status), text));
			}
			listDeclarations.Adapter = declarations;
		}

		void ButtonCallback_Click(object sender, EventArgs e)
		{
			Activity.StartActivity(typeof(ActivityCallback));
		}

		void ButtonNewRequest_Click(object sender, EventArgs e)
		{
			Activity.StartActivity(typeof(ActivityNewRequest));
		}

		void ButtonNewDeclaration_Click(object sender, EventArgs e)
		{
			Activity.StartActivity(typeof(ActivityNewDeclaration));
		}
	}
}
