/*
 * Exercises the preset and scene edit dialogs through their view models. A successful save adds to
 * PresetProvider or SceneStore and calls the close action; a failed check sets a message and
 * leaves the dialog open. Sharing the ApplicationData collection keeps these tests from running
 * alongside the other tests in that collection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Ixremex.Application.Providers;
using Ixremex.Application.Stores.Scenes;
using Ixremex.UI.Wpf.ViewModels;
using Xunit;

namespace Ixremex.Tests
{
    /// <summary>
    /// The edit dialogs' own rules, through their view models (the ones that name no WPF type).
    /// </summary>
    [Collection("ApplicationData")]
    public class DialogsTests
    {
        [Fact]
        public async Task PresetDialogSavesAndItsEditTitleNamesThePresetOnceLoaded()
        {
            var closed = false;
            // A Guid in the name keeps it from clashing with presets that other tests saved.
            var add = new PresetEditViewModel(() => closed = true) { Name = "Dialog " + Guid.NewGuid(), FrameWidth = 1920, FrameHeight = 1080, Fps = 25 };
            add.Save.Execute(null);
            Assert.True(closed);
            var stored = PresetProvider.GetAll().Single(p => p.Name == add.Name);

            // The edit form gets no close action and is loaded by id afterwards.
            var edit = new PresetEditViewModel(null, stored.Id);
            var raised = new ConcurrentQueue<string>();
            edit.PropertyChanged += (_, e) => raised.Enqueue(e.PropertyName);
            // The title is set by loading, so the PropertyChanged names raised meanwhile are
            // recorded and checked for WindowTitle.
            await edit.LoadPreset(stored.Id);

            Assert.Contains(nameof(PresetEditViewModel.WindowTitle), raised);
            Assert.Equal("Update preset " + add.Name, edit.WindowTitle);
        }

        [Fact]
        public void SceneNameIsTrimmedAndMustBeUniqueIgnoringCase()
        {
            var taken = "Intro " + Guid.NewGuid().ToString("N");
            SceneStore.AddOrUpdateScene(new Scene { Id = Guid.NewGuid(), Name = taken, Placeholder = new PlaceholderScene(), Stream = new StreamScene() });
            var closed = false;
            // Upper-cased and padded with spaces, this name still clashes with the stored one
            // after trimming and a case-insensitive compare.
            var scene = new SceneEditViewModel(() => closed = true) { Name = " " + taken.ToUpperInvariant() + " " };

            scene.Save.Execute(null);
            Assert.Equal("Name must be unique", scene.ValidationMessage);
            Assert.False(closed);

            var outro = "Outro " + Guid.NewGuid().ToString("N");
            scene.Name = " " + outro + " ";
            scene.Save.Execute(null);
            Assert.True(closed);
            // The stored scene carries the trimmed name.
            Assert.Single(SceneStore.GetAllScenes(), s => s.Name == outro);
        }
    }
}
