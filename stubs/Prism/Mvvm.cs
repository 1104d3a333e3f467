// Stand-in for Prism 6 Mvvm: property change notification and view-model location.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocationProvider
    {
        /// <summary>
        /// A type in a .View. namespace maps to the same name in .ViewModel. with ViewModel
        /// appended, e.g. X.View.OptionSettingContent to X.ViewModel.OptionSettingContentViewModel.
        /// Prism's default instead swaps .Views. for .ViewModels. and appends only Model when the
        /// name ends in View.
        /// </summary>
        private static Func<Type, Type> viewTypeToViewModelTypeResolver = viewType =>
            Type.GetType(viewType.FullName.Replace(".View.", ".ViewModel.") + "ViewModel, " + viewType.Assembly.FullName);
        private static Func<Type, object> viewModelFactory = Activator.CreateInstance;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver)
        {
            viewTypeToViewModelTypeResolver = resolver;
        }

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
        {
            viewModelFactory = factory;
        }

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            Type viewModelType = viewTypeToViewModelTypeResolver(view.GetType());
            if (viewModelType != null)
            {
                setDataContext(view, viewModelFactory(viewModelType));
            }
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
            }
        }
    }
}
