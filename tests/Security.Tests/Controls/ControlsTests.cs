using System;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.RD.Controls;
using Xunit;

namespace Security.Tests.Controls
{
	public class ControlsTests
	{
		[Fact]
		public void DecimalBoxTakesDecimalAndRefusesBadText()
		{
			using (var form = new Form())
			using (var box = new DecimalBox { Minimum = 0, Maximum = 100 })
			{
				form.Controls.Add(box);
				box.Text = "42.5";
				Assert.True(box.IsParsed);
				Assert.Equal(42.5m, box.Value);
				box.Text = "abc";
				Assert.False(box.IsParsed);
				Assert.Equal(42.5m, box.Value);
				box.Value = 500m;
				box.Maximum = 100m;
				Assert.Equal(100m, box.Value);
			}
		}

		[Fact]
		public void DecimalBoxRaisesValidatingForTheFormsOwnRule()
		{
			using (var form = new Form())
			using (var box = new DecimalBox { Minimum = 0, Maximum = 100 })
			{
				form.Controls.Add(box);
				box.Text = "60";
				box.Validating += (s, e) => e.Cancel = box.Value > 50;
				form.Show();
				Assert.False(form.ValidateChildren());
				form.Close();
			}
		}

		[Fact]
		public void ButtonNonSelectableNeverTakesFocus()
		{
			using (var form = new Form())
			using (var box = new TextBox())
			using (var button = new ButtonNonSelectable())
			{
				form.Controls.Add(box);
				form.Controls.Add(button);
				form.Show();
				form.ActiveControl = box;
				Assert.False(button.CanSelect);
				form.SelectNextControl(box, true, true, true, true);
				Assert.Same(box, form.ActiveControl);
				form.Close();
			}
		}
	}
}
