using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
	/// <summary>
	/// View model for change password dialog.
	/// </summary>
	public class ChangePasswordDialogViewModel : MessageBoxDialogViewModel
	{
		/// <summary>
		/// Both start empty, so a fresh dialog can already be submitted because the two empty
		/// strings match.
		/// </summary>
		private string _newPassword = string.Empty;
		private string _confirmNewPassword = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="ChangePasswordDialogViewModel"/> class.
		/// </summary>
		/// <param name="localizer">The localizer for string values.</param>
		public ChangePasswordDialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
			: base(localizer)
		{
		}

		/// <summary>
		/// Clears the entered passwords and shows the dialog.
		/// </summary>
		public new virtual Task<MessageBoxResult> ShowAsync()
		{
			// Clears both fields on every show, so text from an earlier open never carries over.
			_newPassword = string.Empty;
			_confirmNewPassword = string.Empty;
			return base.ShowAsync();
		}

		/// <summary>
		/// Gets the new password entered by the user.
		/// </summary>
		public string NewPassword
		{
			get { return _newPassword; }
		}

		/// <summary>
		/// Gets a value indicating whether the user can submit this dialog.
		/// </summary>
		public virtual bool CanSubmit
		{
			// Only checks that the two entries match; an empty password with an empty confirmation
			// also passes.
			get { return NewPassword == _confirmNewPassword; }
		}

		/// <summary>
		/// Raises the CanSubmit change only when the match state flips, for example "ab" and "ab"
		/// becoming "abc" and "ab".
		/// </summary>
		internal void SetNewPassword(string newPassword)
		{
			// Notify property change only if result will change
			bool canSubmitBeforeChange = CanSubmit;
			{
				_newPassword = newPassword;
			}
			if (canSubmitBeforeChange != CanSubmit)
			{
				OnPropertyChanged(nameof(CanSubmit));
			}
		}

		internal void SetConfirmNewPassword(string confirmNewPassword)
		{
			// Notify property change only if result will change
			bool canSubmitBeforeChange = CanSubmit;
			{
				_confirmNewPassword = confirmNewPassword;
			}
			if (canSubmitBeforeChange != CanSubmit)
			{
				OnPropertyChanged(nameof(CanSubmit));
			}
		}

		/// <summary>
		/// Guards Yes even when the view does not disable it, so a mismatched pair never closes the
		/// dialog as accepted.
		/// </summary>
		internal override void OnClickYes()
		{
			if (CanSubmit)
				base.OnClickYes();
		}
	}
}
