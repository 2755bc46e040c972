/*
 * Wraps a WPF Binding in a Freezable, so binding settings can be declared as a freezable object
 * and cloned with it. Nearly every property passes its get and set straight to one inner Binding,
 * which is created lazily, so this object keeps no separate copy of those values. Three extra
 * properties are plain auto-properties held only here. Freezable cloning first calls
 * CreateInstanceCore for a blank instance and then CloneCore, which copies each setting from the
 * source onto that instance through the same forwarding properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Binding = System.Windows.Data.Binding;

namespace WorkScheduler.Base.Common {
  public class FreezableBinding : Freezable {
    #region private field
    /// <summary>
    /// Stays null until the Binding property is first read. Every forwarding property goes through
    /// that getter, so even reading a property creates the inner Binding.
    /// </summary>
    private Binding _binding = null;
    #endregion

    #region Binding Properties
    /// <summary>
    /// The DefaultValue attributes tell designers and XAML serialization which values can be left
    /// out. They set nothing: the actual values come from the inner Binding.
    /// </summary>
    [DefaultValue(null)]
    public object AsyncState {
      get { return this.Binding.AsyncState; }
      set { this.Binding.AsyncState = value; }
    }

    [DefaultValue(false)]
    public bool IsAsync {
      get { return this.Binding.IsAsync; }
      set { this.Binding.IsAsync = value; }
    }

    [DefaultValue(false)]
    public bool BindsDirectlyToSource {
      get { return this.Binding.BindsDirectlyToSource; }
      set { this.Binding.BindsDirectlyToSource = value; }
    }

    [DefaultValue(null)]
    public IValueConverter Converter {
      get { return this.Binding.Converter; }
      set { this.Binding.Converter = value; }
    }

    [DefaultValue(null)]
    [TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))]
    public System.Globalization.CultureInfo ConverterCulture {
      get { return this.Binding.ConverterCulture; }
      set { this.Binding.ConverterCulture = value; }
    }

    [DefaultValue(null)]
    public object ConverterParameter {
      get { return this.Binding.ConverterParameter; }
      set { this.Binding.ConverterParameter = value; }
    }

    [DefaultValue(null)]
    public string ElementName {
      get { return this.Binding.ElementName; }
      set { this.Binding.ElementName = value; }
    }

    [DefaultValue(BindingMode.Default)]
    public BindingMode Mode {
      get { return this.Binding.Mode; }
      set { this.Binding.Mode = value; }
    }

    [DefaultValue(false)]
    public bool NotifyOnSourceUpdated {
      get { return this.Binding.NotifyOnSourceUpdated; }
      set { this.Binding.NotifyOnSourceUpdated = value; }
    }

    [DefaultValue(false)]
    public bool NotifyOnTargetUpdated {
      get { return this.Binding.NotifyOnTargetUpdated; }
      set { this.Binding.NotifyOnTargetUpdated = value; }
    }

    [DefaultValue(false)]
    public bool NotifyOnValidationError {
      get { return this.Binding.NotifyOnValidationError; }
      set { this.Binding.NotifyOnValidationError = value; }
    }

    [DefaultValue(null)]
    public PropertyPath Path {
      get { return this.Binding.Path; }
      set { this.Binding.Path = value; }
    }

    [DefaultValue(null)]
    public RelativeSource RelativeSource {
      get { return this.Binding.RelativeSource; }
      set { this.Binding.RelativeSource = value; }
    }

    [DefaultValue(null)]
    public object Source {
      get { return this.Binding.Source; }
      set { this.Binding.Source = value; }
    }

    /// <summary>
    /// Hidden from designer serialization, so this delegate-typed property is never written out.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public UpdateSourceExceptionFilterCallback UpdateSourceExceptionFilter {
      get { return this.Binding.UpdateSourceExceptionFilter; }
      set { this.Binding.UpdateSourceExceptionFilter = value; }
    }

    [DefaultValue(UpdateSourceTrigger.PropertyChanged)]
    public UpdateSourceTrigger UpdateSourceTrigger {
      get { return this.Binding.UpdateSourceTrigger; }
      set { this.Binding.UpdateSourceTrigger = value; }
    }

    [DefaultValue(false)]
    public bool ValidatesOnDataErrors {
      get { return this.Binding.ValidatesOnDataErrors; }
      set { this.Binding.ValidatesOnDataErrors = value; }
    }

    [DefaultValue(false)]
    public bool ValidatesOnExceptions {
      get { return this.Binding.ValidatesOnExceptions; }
      set { this.Binding.ValidatesOnExceptions = value; }
    }

    [DefaultValue(null)]
    public string XPath {
      get { return this.Binding.XPath; }
      set { this.Binding.XPath = value; }
    }

    /// <summary>
    /// Has no setter: callers add rules to the inner Binding's own collection, and CloneCore fills
    /// it the same way.
    /// </summary>
    [DefaultValue(null)]
    public Collection<ValidationRule> ValidationRules {
      get { return this.Binding.ValidationRules; }
    }

    [DefaultValue(null)]
    public object FallbackValue
    {
      get { return this.Binding.FallbackValue; }
      set { this.Binding.FallbackValue = value; }
    }
    #endregion

    #region Additional Properties
    /// <summary>
    /// Unlike the properties above, these three are stored only on this object and are never passed
    /// to the inner Binding.
    /// </summary>
    [DefaultValue("")]
    public string BindingGroupName { get; set; } = "";
    public object TargetNullValue { get; set; }
    [DefaultValue("")]
    public string StringFormat { get; set; } = "";
    #endregion


    /// <summary>
    /// Creates the Binding on first access and returns that same instance from then on, so all the
    /// properties share one object.
    /// </summary>
    protected Binding Binding {
      get {
        if (_binding == null) {
          _binding = new Binding();
        }

        return _binding;
      }
    }

    protected override void CloneCore(Freezable sourceFreezable) {
      // If the source is of another type, this instance stays blank and base.CloneCore is skipped.
      if (!(sourceFreezable is FreezableBinding sourceBinding)) {
        return;
      }

      this.BindingGroupName = sourceBinding.BindingGroupName;
      this.FallbackValue = sourceBinding.FallbackValue;
      this.StringFormat = sourceBinding.StringFormat;
      this.TargetNullValue = sourceBinding.TargetNullValue;

      // Only one of ElementName, RelativeSource and Source is copied, checked in that order,
      // because a WPF Binding throws InvalidOperationException when more than one kind of source
      // is set.
      if (sourceBinding.ElementName != null) {
        this.ElementName = sourceBinding.ElementName;
      }
      else if (sourceBinding.RelativeSource != null) {
        this.RelativeSource = sourceBinding.RelativeSource;
      }
      else if (sourceBinding.Source != null) {
        this.Source = sourceBinding.Source;
      }

      this.AsyncState = sourceBinding.AsyncState;
      this.IsAsync = sourceBinding.IsAsync;
      this.BindsDirectlyToSource = sourceBinding.BindsDirectlyToSource;
      this.Converter = sourceBinding.Converter;
      this.ConverterCulture = sourceBinding.ConverterCulture;
      this.ConverterParameter = sourceBinding.ConverterParameter;
      this.Mode = sourceBinding.Mode;
      this.NotifyOnSourceUpdated = sourceBinding.NotifyOnSourceUpdated;
      this.NotifyOnTargetUpdated = sourceBinding.NotifyOnTargetUpdated;
      this.NotifyOnValidationError = sourceBinding.NotifyOnValidationError;
      this.Path = sourceBinding.Path;
      this.UpdateSourceExceptionFilter = sourceBinding.UpdateSourceExceptionFilter;
      this.UpdateSourceTrigger = sourceBinding.UpdateSourceTrigger;
      this.ValidatesOnDataErrors = sourceBinding.ValidatesOnDataErrors;
      this.ValidatesOnExceptions = sourceBinding.ValidatesOnExceptions;
      this.XPath = sourceBinding.XPath;

      // Each rule is added to the clone's collection by reference, so the source and the clone
      // share the same ValidationRule objects.
      foreach (ValidationRule rule in sourceBinding.ValidationRules) {
        this.ValidationRules.Add(rule);
      }

      base.CloneCore(sourceFreezable);
    }

    /// <summary>
    /// Freezable requires this override. Cloning calls it to get the blank FreezableBinding that
    /// CloneCore then fills.
    /// </summary>
    protected override Freezable CreateInstanceCore() {
      return new FreezableBinding();
    }
  }
}
