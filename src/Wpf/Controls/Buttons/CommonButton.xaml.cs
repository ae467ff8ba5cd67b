/*
 * Wraps an inner button in a user control that exposes the command, icon geometry, text, view box
 * size and corner radius as bindable dependency properties. It re-raises the inner button's click
 * as its own bubbling Click routed event. Handlers are attached in the constructor, removed on
 * Unloaded and attached again on Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Wpf.Controls.Buttons;

public partial class CommonButton : UserControl
{
	public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CommonButton), new PropertyMetadata(null));

	public static readonly DependencyProperty PathDataProperty = DependencyProperty.Register("PathData", typeof(Geometry), typeof(CommonButton), new PropertyMetadata(null));

	public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(CommonButton), new PropertyMetadata(string.Empty));

	/// <summary>
	/// Bubbling, so a parent element can handle the click of any CommonButton inside it.
	/// </summary>
	public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CommonButton));

	public static readonly DependencyProperty ViewBoxHeightProperty = DependencyProperty.Register("ViewBoxHeight", typeof(double), typeof(CommonButton), new PropertyMetadata(0.0));

	public static readonly DependencyProperty ViewBoxWidthProperty = DependencyProperty.Register("ViewBoxWidth", typeof(double), typeof(CommonButton), new PropertyMetadata(0.0));

	/// <summary>
	/// The corner radius is 8 when nothing sets it.
	/// </summary>
	public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(double), typeof(CommonButton), new PropertyMetadata(8.0));

	/// <summary>
	/// These wrappers go through GetValue and SetValue, so bindings and styles set the value
	/// through the dependency property system.
	/// </summary>
	public ICommand Command
	{
		get
		{
			return (ICommand)GetValue(CommandProperty);
		}
		set
		{
			SetValue(CommandProperty, value);
		}
	}

	public Geometry PathData
	{
		get
		{
			return (Geometry)GetValue(PathDataProperty);
		}
		set
		{
			SetValue(PathDataProperty, value);
		}
	}

	public string ButtonText
	{
		get
		{
			return (string)GetValue(ButtonTextProperty);
		}
		set
		{
			SetValue(ButtonTextProperty, value);
		}
	}

	/// <summary>
	/// Add and remove go through AddHandler and RemoveHandler, so subscribers join the routed event
	/// and do not use a plain delegate list.
	/// </summary>
	public event RoutedEventHandler Click
	{
		add
		{
			AddHandler(ClickEvent, value);
		}
		remove
		{
			RemoveHandler(ClickEvent, value);
		}
	}

	public double ViewBoxHeight
	{
		get
		{
			return (double)GetValue(ViewBoxHeightProperty);
		}
		set
		{
			SetValue(ViewBoxHeightProperty, value);
		}
	}

	public double ViewBoxWidth
	{
		get
		{
			return (double)GetValue(ViewBoxWidthProperty);
		}
		set
		{
			SetValue(ViewBoxWidthProperty, value);
		}
	}

	public double CornerRadius
	{
		get
		{
			return (double)GetValue(CornerRadiusProperty);
		}
		set
		{
			SetValue(CornerRadiusProperty, value);
		}
	}

	public CommonButton()
	{
		InitializeComponent();
		// Handlers are attached here and detached on Unloaded, so they stop once the control
		// leaves the tree; Loaded attaches them again when it comes back.
		RootButton.Click += OnCommonButtonClick;
		IsEnabledChanged += OnIsEnabledChanged;
		Unloaded += OnCommonButtonUnloaded;
		Loaded += OnCommonButtonLoaded;
	}

	/// <summary>
	/// Loaded also fires the first time the control enters the tree, so the handlers the
	/// constructor attached are removed and attached again here. Only Loaded itself stays attached
	/// across unloads, which lets the other handlers come back.
	/// </summary>
	private void OnCommonButtonLoaded(object sender, RoutedEventArgs e)
	{
		// Detaching first keeps a handler from being attached twice.
		OnCommonButtonUnloaded(sender, e);
		RootButton.Click += OnCommonButtonClick;
		IsEnabledChanged += OnIsEnabledChanged;
		Unloaded += OnCommonButtonUnloaded;
	}

	/// <summary>
	/// Sets the inner button's foreground brush each time the enabled state flips.
	/// </summary>
	private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if(!IsEnabled)
		{
			RootButton.Foreground = new SolidColorBrush(ColorsExtension.ConvertToColor("#FFFFFF", false));
		}
		else
		{
			RootButton.Foreground = new SolidColorBrush(ColorsExtension.ConvertToColor("#FFFFFF", false));
		}
	}

	/// <summary>
	/// Also removes itself from Unloaded; Loaded adds it back.
	/// </summary>
	private void OnCommonButtonUnloaded(object sender, RoutedEventArgs e)
	{
		RootButton.Click -= OnCommonButtonClick;
		IsEnabledChanged -= OnIsEnabledChanged;
		Unloaded -= OnCommonButtonUnloaded;
	}

	/// <summary>
	/// Turns the inner button's click into this control's Click event, raised from this control, so
	/// outside handlers see the CommonButton and not the inner button.
	/// </summary>
	private void OnCommonButtonClick(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(ClickEvent));
	}
}
