/*
 * Collects a declaration: an addressee, a text and any number of attached documents, each a
 * document type from the spinner plus a file picked on the phone. The file field's
 * OnChoseFileNeedShow event opens the system picker. The result comes back through
 * OnActivityResult, which hands the resolved path to the field. Attach copies the type and path
 * into the in-memory documents list and redraws the list. Save builds a DeclarationInfo from the
 * trimmed fields and every attached document, adds it to the current account and closes the
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	/// <summary>
	/// Новое заявление: кому, текст и прикреплённые документы (вид документа и файл с телефона)
	/// </summary>
	[Activity(Label = "@string/declaration_new", WindowSoftInputMode = SoftInput.StateHidden)]
	public class ActivityNewDeclaration : AppCompatActivity
	{
		/// <summary>
		/// Request code shared by the picker launch and the check in OnActivityResult.
		/// </summary>
		private const int REQUEST_CODE_FILE = 460;

		private FieldInput fieldWhom;
		private FieldInput fieldText;
		private FieldInputSpinner fieldDocumentType;
		private FieldInput fieldFile;
		private ListView listDocuments;
		private View parentLayout;

		/// <summary>
		/// Documents attached so far; they exist only in this activity instance and reach the
		/// account only when Save is pressed.
		/// </summary>
		private List<DocumentInfo> documents = new List<DocumentInfo>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_new_declaration);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			fieldWhom = FindViewById<FieldInput>(Resource.Id.fieldWhom);
			fieldText = FindViewById<FieldInput>(Resource.Id.fieldText);
			fieldDocumentType = FindViewById<FieldInputSpinner>(Resource.Id.fieldDocumentType);
			// Spinner items follow the enum's declared order, and the selected index is cast
			// straight back to EDocumentType when attaching, so position 0 must map to the enum
			// value 0, position 1 to value 1, and so on.
			fieldDocumentType.SetItems(Enum.GetValues(typeof(EDocumentType)).Cast<EDocumentType>().Select(DeclarationHelper.DocumentTypeToString).ToList());
			fieldFile = FindViewById<FieldInput>(Resource.Id.fieldFile);
			fieldFile.OnChoseFileNeedShow += FieldFile_OnChoseFileNeedShow;
			fieldFile.OnChoseError += FieldFile_OnChoseError;
			listDocuments = FindViewById<ListView>(Resource.Id.listDocuments);
			parentLayout = FindViewById(Android.Resource.Id.Content);

			FindViewById(Resource.Id.buttonAttach).Click += ButtonAttach_Click;
			FindViewById(Resource.Id.buttonSave).Click += ButtonSave_Click;
		}

		/// <summary>
		/// Выбор файла документа на телефоне
		/// </summary>
		private void FieldFile_OnChoseFileNeedShow()
		{
			Intent intent = new Intent(Intent.ActionGetContent);
			intent.SetType("*/*");
			StartActivityForResult(intent, REQUEST_CODE_FILE);
		}

		private void FieldFile_OnChoseError(string error)
		{
			UiHelper.ShowOkSnackbar(parentLayout, error);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A cancelled picker, a result for another request code or a result without a Uri
			// leaves the field as it was.
			if (requestCode == REQUEST_CODE_FILE && resultCode == Result.Ok && data != null && data.Data != null)
			{
				fieldFile.FileChoseActivityFinished(FileUtils.GetRealPathFromURI(this, data.Data));
			}
		}

		private void ButtonAttach_Click(object sender, EventArgs e)
		{
			// Both a document type and a file are required; a negative index means no type is
			// selected.
			if (fieldDocumentType.SelectedIndex < 0 || fieldFile.LastFilePath == null)
			{
				UiHelper.ShowOkSnackbar(parentLayout, Resource.String.document_choose);
				return;
			}

			documents.Add(new DocumentInfo((EDocumentType)fieldDocumentType.SelectedIndex, fieldFile.LastFilePath));
			// Passes null back to the file field once its path has been stored in the documents
			// list.
			fieldFile.FileChoseActivityFinished(null);

			// A new adapter is filled from the whole list on each attach, because
			// FieldInfoAdapter.Add does not notify the ListView.
			var adapter = new FieldInfoAdapter(this, Resource.Layout.fieldInfoTag);
			foreach (var document in documents)
				adapter.Add(new FieldInfoItem(DeclarationHelper.DocumentTypeToString(document.Type), document.GetStringFileName()));
			listDocuments.Adapter = adapter;
		}

		private void ButtonSave_Click(object sender, EventArgs e)
		{
			var whom = fieldWhom.Text.Trim();
			var text = fieldText.Text.Trim();
			// Input of only spaces counts as empty after Trim; attached documents are optional.
			if (whom == "" || text == "")
			{
				UiHelper.ShowOkSnackbar(parentLayout, Resource.String.fill_all_fields);
				return;
			}

			var declaration = new DeclarationInfo(whom, text, DateTime.Now);
			foreach (var document in documents)
				declaration.AddDocument(document);
			AppLk.AccountManager.CurrentAccount.AddDeclaration(declaration);
			Finish();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
				Finish();
			return true;
		}
	}
}
