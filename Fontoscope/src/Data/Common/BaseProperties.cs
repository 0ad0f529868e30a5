/*
 * Base for bindable objects: setting IsBusy raises change notices for both IsBusy and its inverse
 * IsNotBusy, so views bound to either one stay in step.
 */
using System.ComponentModel;

namespace LordaNia.Common;

public class BaseProperties : INotifyPropertyChanged
{
    private bool isBusy;

    public event PropertyChangedEventHandler? PropertyChanged;

    public virtual bool IsBusy
    {
        get => isBusy;
        set
        {
            isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(IsNotBusy));
        }
    }

    public bool IsNotBusy => !IsBusy;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
