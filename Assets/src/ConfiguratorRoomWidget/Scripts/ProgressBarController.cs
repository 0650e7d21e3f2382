/// <summary>
/// Tracks a step index for a multi-step progress display and forwards it to the static
/// ProgressBarManager. The index starts at -1, so the first NextStep sends 0, which is shown as
/// step 1. UpdateCurrent resends the same index with a new caption, and Stop hides the panel.
/// </summary>
public class ProgressBarController
{
    private int _totalStepsCount;
    private int _currentStep = -1;
    public ProgressBarController(int totalStepsCount)
    {
        _totalStepsCount = totalStepsCount;
    }

    public void SetStepCount(int count)
    {
        _totalStepsCount = count;
    }

    public void NextStep(string message)
    {
        ProgressBarManager.SetProgressStep(message, ++_currentStep, _totalStepsCount);
    }

    public void UpdateCurrent(string message)
    {
        ProgressBarManager.SetProgressStep(message, _currentStep, _totalStepsCount);
    }

    public void Stop()
    {
        ProgressBarManager.Hide();
    }
}
