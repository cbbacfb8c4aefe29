/*
 * Checks the window's start state and the cancel path from step two back to step one. Private
 * fields are read with Wizard.Field, and controls are touched only through OnUi on the window's UI
 * thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowOpensWithScratchFolderSettingsAndStepOne()
        {
            using (Wizard wizard = new Wizard())
            {
                // The scratch folder must be under the temp path and already exist once the window
                // has opened.
                string scratch = wizard.Field<string>("strTempPath");
                Assert.StartsWith(Path.GetTempPath() + "PSTConverterWizard_Temp_", scratch);
                Assert.True(Directory.Exists(scratch));
                Assert.Equal("PST Converter Wizard", wizard.Field<string>("strSoftwareTitle"));
                Assert.Equal(10143, wizard.Field<int>("intPort_Target"));
                Assert.True(wizard.OnUi(() => wizard.Control<Label>("lblStep1").Font.Bold && wizard.Control<Panel>("pnlSource").Visible));
                Assert.False(wizard.OnUi(() => wizard.Control<Label>("lblStep2").Font.Bold));
            }
        }

        [Fact]
        public void CancelOnStepTwoAsksAndGoesBackToStepOne()
        {
            using (Wizard wizard = new Wizard())
            {
                // PerformClick runs synchronously on the UI thread, so step two is shown before
                // the next line reads it.
                wizard.OnUi(() => wizard.Control<Button>("btnNext").PerformClick());
                Assert.True(wizard.OnUi(() => wizard.Control<Label>("lblStep2").Font.Bold));
                // Click uses BeginInvoke, because the modal confirmation box would block a
                // synchronous call and this thread must stay free to answer it.
                wizard.Click("btnCancel");
                wizard.WaitAnswering(() => wizard.Boxes.Count == 1, text => "Yes", TimeSpan.FromSeconds(30));
                Assert.Equal(A.GetTranslation("Alert17"), wizard.Boxes.Single());
                // Gives the window time to act on the "Yes" answer before step one is checked.
                Thread.Sleep(300);
                Assert.True(wizard.OnUi(() => wizard.Control<Label>("lblStep1").Font.Bold && wizard.Control<Panel>("pnlSource").Visible));
                Assert.Equal(1, wizard.Field<int>("count"));
            }
        }
    }
}
