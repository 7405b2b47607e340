// Stand-in for Prism.Core / Prism.Forms (Prism.Mvvm): BindableBase and the view model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Sets a view's BindingContext to its view model: Views.XView maps to ViewModels.XViewModel
    /// in the view's assembly. Nothing happens where no such type exists.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue is bool b && b) Autowire(bindable);
                });

        /// <summary>Builds a view model for a view; set by the application.</summary>
        public static Func<BindableObject, Type, object> ViewModelFactory { get; set; } = (view, type) => Activator.CreateInstance(type);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void Autowire(BindableObject view)
        {
            var viewType = view.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            var vmType = viewType.Assembly.GetType(name);
            if (vmType == null) return;
            view.BindingContext = ViewModelFactory(view, vmType);
        }
    }
}

namespace Prism.Services
{
    /// <summary>Marks the namespace; the app imports it without using a type of it.</summary>
    internal static class NamespaceMarker { }
}

namespace Prism.Services.Dialogs
{
    internal static class NamespaceMarker { }
}
