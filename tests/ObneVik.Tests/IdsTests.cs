using DotNetCommon.Utils;
using ObneVik.ViewModel.Wizards.Base;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>The named string ids (no numbers in the repo) go by name; NOERROR stays the Validators' 0.</summary>
	public class IdsTests
	{
		[Fact]
		public void APageShowsANamedErrorByNameAndItsResetClearsIt()
		{
			var page = new DTWizardPageBaseVM(null);
			page.ErrorText.TranslationName = UID.DT40WP5_MIN_SIZE_ALERT;
			Assert.Equal("DT40WP5_MIN_SIZE_ALERT", page.ErrorText.Value);

			Assert.True(page.CanMoveToNextPage());
			Assert.Null(page.ErrorText.TranslationName);
			Assert.Equal((int)UID.NOERROR, Validators.ValidateVHDLabel("Data"));
		}
	}
}
