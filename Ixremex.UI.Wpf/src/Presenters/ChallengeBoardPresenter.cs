/*
 * Opens the challenge board window and then, on top of it, a modal camera inspection dialog. The
 * board's view model gets the camera provider, the chosen prompt group and scene, the match info,
 * the translations and the board window's close method. The dialog's view model gets the camera
 * service, the board's StartMatch and the dialog's own close method.
 */
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Decisions;
using Ixremex.Application.Stores.Scenes;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Views;
using RecEngine.Engine.Abstractions.Providers;

namespace Ixremex.UI.Wpf.Presenters;

internal sealed class ChallengeBoardPresenter : BasePresenter<ChallengeBoard>
{
    public ChallengeBoardViewModel ViewModel;
    private readonly ICameraService _cameraService;

    public ChallengeBoardPresenter(ICameraService cameraService,
        ICameraProvider cameraProvider,
        MatchInfoEntity matchInfo,
        DecisionGroup selectedPromptGroup,
        Scene selectedScene,
        TranslationsEntity translations)
    {
        ViewModel = new ChallengeBoardViewModel(cameraProvider, selectedPromptGroup, selectedScene, matchInfo,
            translations, View.Close);
        View.DataContext = ViewModel;
        _cameraService = cameraService;
    }

    public override void Show()
    {
        base.Show();

        var cameraView = new CamerasInspection();
        cameraView.DataContext = new CamerasInspectionViewModel(_cameraService, ViewModel.StartMatch, cameraView.Close);
        // ShowDialog blocks, so Show does not return until the inspection dialog has closed.
        cameraView.ShowDialog();
    }
}
