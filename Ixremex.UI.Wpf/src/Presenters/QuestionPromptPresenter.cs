/*
 * Shows a modal prompt whose "Yes" and "Cancel" buttons run async callbacks supplied by the
 * caller. ShowDialog stores the callbacks, builds a new view model with commands that call them,
 * binds it and opens the window. ShowLoading depends on ShowDialog having created the view model
 * first.
 */
using System;
using System.Threading.Tasks;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.Presenters;

public class QuestionPromptPresenter : BasePresenter<QuestionPrompt>
{
    public QuestionPromptViewModel QuestionPromptViewModel;
    private Func<Task> _positiveAction;
    private Func<Task> _negativeAction;
    
    public void ShowDialog(string promptTitle, string message, Func<Task> action, Func<Task> no, bool showNegativeActionButton = true)
    {
        _positiveAction = action;
        _negativeAction = no;
        
        QuestionPromptViewModel = new QuestionPromptViewModel
        (
            promptTitle, message,
            new AsyncCommand(async _ =>
            {
                // The loader is shown for the positive button even when no positive callback was
                // given.
                QuestionPromptViewModel.ShowLoader();
                // A null callback makes the left side null, and null > 0 is false, so the branch
                // is skipped without an exception.
                if (_positiveAction?.GetInvocationList().Length > 0)
                {
                    // The returned task is not awaited, so the selection flags below are set once
                    // the callback hands back its task, which can be before the callback has
                    // finished.
                    _positiveAction.Invoke();
                    QuestionPromptViewModel.PositiveButtonSelected = true;
                    QuestionPromptViewModel.NegativeButtonSelected = false;
                }
                await Task.CompletedTask;
            }),
            new AsyncCommand(async _ =>
            {
                if (_negativeAction?.GetInvocationList().Length > 0)
                {
                    _negativeAction.Invoke();
                    QuestionPromptViewModel.PositiveButtonSelected = false;
                    QuestionPromptViewModel.NegativeButtonSelected = true;
                }
                await Task.CompletedTask;
            }), "Yes", "Cancel", showNegativeActionButton);

        View.DataContext = QuestionPromptViewModel;

        ShowDialog();
    }

    public void ShowLoading()
    {
        QuestionPromptViewModel.ShowLoader();
    }
}
