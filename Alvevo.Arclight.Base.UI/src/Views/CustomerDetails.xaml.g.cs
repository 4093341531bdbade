namespace Alvevo.Arclight.Base.UI.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    using System.Linq;
    using System.Reflection;
    
    
    public partial class CustomerDetails : Xamarin.Forms.ContentView {
        
        private sealed partial class w {
            
            internal object LoadDataTemplate() {
                Xamarin.Forms.Xaml.StaticResourceExtension _StaticResourceExtension;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _StaticResourceExtension = new Xamarin.Forms.Xaml.StaticResourceExtension ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 287 , 17 ) ;
                Xamarin.Forms.Xaml.StaticResourceExtension _StaticResourceExtension1;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _StaticResourceExtension1 = new Xamarin.Forms.Xaml.StaticResourceExtension ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 294 , 21 ) ;
                
                string _valueString1;
                
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _valueString1 = "\uE810" , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 295 , 21 ) ;
                Xamarin.Forms.Label label;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( label = new Xamarin.Forms.Label ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 289 , 18 ) ;
                Syncfusion.XForms.Border.SfBorder sfBorder;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( sfBorder = new Syncfusion.XForms.Border.SfBorder ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 285 , 14 ) ;
                Xamarin.Forms.Internals.NameScope _namescope = new Xamarin.Forms.Internals.NameScope ( );
                Xamarin.Forms.Internals.NameScope.SetNameScope ( sfBorder , _namescope );
                ((global::Xamarin.Forms.BindableObject)sfBorder).SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
                _StaticResourceExtension.Key = "SFBorderImage";
                Xamarin.Forms.Xaml.StaticResourceExtension param = _StaticResourceExtension;
                
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider ();
                var _IProvideValueTarget = new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider ( new object [] { sfBorder , }.Concat ( parentValues ).ToArray() , Xamarin.Forms.VisualElement.StyleProperty, _namescope);
                serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IProvideValueTarget), _IProvideValueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), _IProvideValueTarget);
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider ix0 = serviceProvider;
                System.Type iType0 = typeof(Xamarin.Forms.Xaml.IXamlTypeResolver);
                Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver iXmlns0 = new Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver ();
                iXmlns0.Add( "" , "http://xamarin.com/schemas/2014/forms");
                iXmlns0.Add( "x" , "http://schemas.microsoft.com/winfx/2009/xaml");
                iXmlns0.Add( "b" , "clr-namespace:Alvevo.Arclight.Base.UI.Behaviors");
                iXmlns0.Add( "button" , "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                iXmlns0.Add( "border" , "clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms");
                iXmlns0.Add( "icons" , "clr-namespace:Alvevo.Arclight.Base.Core.Icons;assembly=Alvevo.Arclight.Base.Core");
                iXmlns0.Add( "itemVms" , "clr-namespace:Alvevo.Arclight.Base.Core.ItemViewModels;assembly=Alvevo.Arclight.Base.Core");
                iXmlns0.Add( "listview" , "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                iXmlns0.Add( "local" , "clr-namespace:Alvevo.Arclight.Base.UI.Elements");
                iXmlns0.Add( "models" , "clr-namespace:Alvevo.Arclight.Base.Core.Models.Alvevo;assembly=Alvevo.Arclight.Base.Core");
                iXmlns0.Add( "progressBar" , "clr-namespace:Syncfusion.XForms.ProgressBar;assembly=Syncfusion.SfProgressBar.XForms");
                iXmlns0.Add( "res" , "clr-namespace:Alvevo.Arclight.Base.UI.Resources");
                iXmlns0.Add( "sfmaps" , "clr-namespace:Syncfusion.SfMaps.XForms;assembly=Syncfusion.SfMaps.XForms");
                iXmlns0.Add( "segmentCollection" , "clr-namespace:System.Collections.Generic;assembly=netstandard");
                iXmlns0.Add( "sys" , "clr-namespace:System;assembly=netstandard");
                iXmlns0.Add( "templateSelector" , "clr-namespace:Alvevo.Arclight.Base.UI.DataTemplateSelectors");
                iXmlns0.Add( "templates" , "clr-namespace:Alvevo.Arclight.Base.UI.Views.Templates");
                iXmlns0.Add( "ffSvgLoading" , "clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms");
                iXmlns0.Add( "ffimageloading" , "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                iXmlns0.Add( "xct" , "http://xamarin.com/schemas/2020/toolkit");
                ix0.Add( iType0, new Xamarin.Forms.Xaml.Internals.XamlTypeResolver ( iXmlns0, typeof(w).GetTypeInfo().Assembly ) );
                serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IXmlLineInfoProvider), new Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new Xamarin.Forms.Xaml.XmlLineInfo(287,17)));
                var value = ((IMarkupExtension)param).ProvideValue(serviceProvider);
                ((global::Xamarin.Forms.NavigableElement)sfBorder).Style = (global::Xamarin.Forms.Style)value;
                ((global::Xamarin.Forms.BindableObject)sfBorder).SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                ((global::Xamarin.Forms.BindableObject)label).SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                ((global::Xamarin.Forms.BindableObject)label).SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                ((global::Xamarin.Forms.BindableObject)label).SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 40.0);
                ((global::Xamarin.Forms.BindableObject)label).SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 40.0);
                _StaticResourceExtension1.Key = "IconFontArclight";
                Xamarin.Forms.Xaml.StaticResourceExtension param1 = _StaticResourceExtension1;
                
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider1 = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider ();
                var _IProvideValueTarget1 = new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider ( new object [] { label , sfBorder , }.Concat ( parentValues ).ToArray() , Xamarin.Forms.VisualElement.StyleProperty, _namescope);
                serviceProvider1.Add(typeof(Xamarin.Forms.Xaml.IProvideValueTarget), _IProvideValueTarget1);
                serviceProvider1.Add(typeof(IReferenceProvider), _IProvideValueTarget1);
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider ix01 = serviceProvider1;
                System.Type iType01 = typeof(Xamarin.Forms.Xaml.IXamlTypeResolver);
                Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver iXmlns01 = new Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver ();
                iXmlns01.Add( "" , "http://xamarin.com/schemas/2014/forms");
                iXmlns01.Add( "x" , "http://schemas.microsoft.com/winfx/2009/xaml");
                iXmlns01.Add( "b" , "clr-namespace:Alvevo.Arclight.Base.UI.Behaviors");
                iXmlns01.Add( "button" , "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                iXmlns01.Add( "border" , "clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms");
                iXmlns01.Add( "icons" , "clr-namespace:Alvevo.Arclight.Base.Core.Icons;assembly=Alvevo.Arclight.Base.Core");
                iXmlns01.Add( "itemVms" , "clr-namespace:Alvevo.Arclight.Base.Core.ItemViewModels;assembly=Alvevo.Arclight.Base.Core");
                iXmlns01.Add( "listview" , "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                iXmlns01.Add( "local" , "clr-namespace:Alvevo.Arclight.Base.UI.Elements");
                iXmlns01.Add( "models" , "clr-namespace:Alvevo.Arclight.Base.Core.Models.Alvevo;assembly=Alvevo.Arclight.Base.Core");
                iXmlns01.Add( "progressBar" , "clr-namespace:Syncfusion.XForms.ProgressBar;assembly=Syncfusion.SfProgressBar.XForms");
                iXmlns01.Add( "res" , "clr-namespace:Alvevo.Arclight.Base.UI.Resources");
                iXmlns01.Add( "sfmaps" , "clr-namespace:Syncfusion.SfMaps.XForms;assembly=Syncfusion.SfMaps.XForms");
                iXmlns01.Add( "segmentCollection" , "clr-namespace:System.Collections.Generic;assembly=netstandard");
                iXmlns01.Add( "sys" , "clr-namespace:System;assembly=netstandard");
                iXmlns01.Add( "templateSelector" , "clr-namespace:Alvevo.Arclight.Base.UI.DataTemplateSelectors");
                iXmlns01.Add( "templates" , "clr-namespace:Alvevo.Arclight.Base.UI.Views.Templates");
                iXmlns01.Add( "ffSvgLoading" , "clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms");
                iXmlns01.Add( "ffimageloading" , "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                iXmlns01.Add( "xct" , "http://xamarin.com/schemas/2020/toolkit");
                ix01.Add( iType01, new Xamarin.Forms.Xaml.Internals.XamlTypeResolver ( iXmlns01, typeof(w).GetTypeInfo().Assembly ) );
                serviceProvider1.Add(typeof(Xamarin.Forms.Xaml.IXmlLineInfoProvider), new Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new Xamarin.Forms.Xaml.XmlLineInfo(294,21)));
                var value1 = ((IMarkupExtension)param1).ProvideValue(serviceProvider1);
                ((global::Xamarin.Forms.NavigableElement)label).Style = (global::Xamarin.Forms.Style)value1;
                ((global::Xamarin.Forms.BindableObject)label).SetValue(global::Xamarin.Forms.Label.TextProperty, _valueString1);
                
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider2 = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider ();
                var _IProvideValueTarget2 = new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider ( new object [] { label , sfBorder , }.Concat ( parentValues ).ToArray() , global::Xamarin.Forms.Label.FontSizeProperty, _namescope);
                serviceProvider2.Add(typeof(Xamarin.Forms.Xaml.IProvideValueTarget), _IProvideValueTarget2);
                serviceProvider2.Add(typeof(IReferenceProvider), _IProvideValueTarget2);
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider ix02 = serviceProvider2;
                System.Type iType02 = typeof(Xamarin.Forms.Xaml.IXamlTypeResolver);
                Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver iXmlns02 = new Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver ();
                iXmlns02.Add( "" , "http://xamarin.com/schemas/2014/forms");
                iXmlns02.Add( "x" , "http://schemas.microsoft.com/winfx/2009/xaml");
                iXmlns02.Add( "b" , "clr-namespace:Alvevo.Arclight.Base.UI.Behaviors");
                iXmlns02.Add( "button" , "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                iXmlns02.Add( "border" , "clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms");
                iXmlns02.Add( "icons" , "clr-namespace:Alvevo.Arclight.Base.Core.Icons;assembly=Alvevo.Arclight.Base.Core");
                iXmlns02.Add( "itemVms" , "clr-namespace:Alvevo.Arclight.Base.Core.ItemViewModels;assembly=Alvevo.Arclight.Base.Core");
                iXmlns02.Add( "listview" , "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                iXmlns02.Add( "local" , "clr-namespace:Alvevo.Arclight.Base.UI.Elements");
                iXmlns02.Add( "models" , "clr-namespace:Alvevo.Arclight.Base.Core.Models.Alvevo;assembly=Alvevo.Arclight.Base.Core");
                iXmlns02.Add( "progressBar" , "clr-namespace:Syncfusion.XForms.ProgressBar;assembly=Syncfusion.SfProgressBar.XForms");
                iXmlns02.Add( "res" , "clr-namespace:Alvevo.Arclight.Base.UI.Resources");
                iXmlns02.Add( "sfmaps" , "clr-namespace:Syncfusion.SfMaps.XForms;assembly=Syncfusion.SfMaps.XForms");
                iXmlns02.Add( "segmentCollection" , "clr-namespace:System.Collections.Generic;assembly=netstandard");
                iXmlns02.Add( "sys" , "clr-namespace:System;assembly=netstandard");
                iXmlns02.Add( "templateSelector" , "clr-namespace:Alvevo.Arclight.Base.UI.DataTemplateSelectors");
                iXmlns02.Add( "templates" , "clr-namespace:Alvevo.Arclight.Base.UI.Views.Templates");
                iXmlns02.Add( "ffSvgLoading" , "clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms");
                iXmlns02.Add( "ffimageloading" , "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                iXmlns02.Add( "xct" , "http://xamarin.com/schemas/2020/toolkit");
                ix02.Add( iType02, new Xamarin.Forms.Xaml.Internals.XamlTypeResolver ( iXmlns02, typeof(w).GetTypeInfo().Assembly ) );
                serviceProvider2.Add(typeof(Xamarin.Forms.Xaml.IXmlLineInfoProvider), new Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new Xamarin.Forms.Xaml.XmlLineInfo(296,21)));
                ((global::Xamarin.Forms.BindableObject)label).SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("24", serviceProvider2));
                ((global::Xamarin.Forms.BindableObject)sfBorder).SetValue(global::Xamarin.Forms.ContentView.ContentProperty, label);
                return sfBorder;
            }
        }
        
        private sealed class y {
            
            internal object[] parentValues;
            
            internal CustomerDetails root;
            
            public y() {        }
            internal object LoadDataTemplate() {
                Xamarin.Forms.Xaml.ReferenceExtension _ReferenceExtension;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _ReferenceExtension = new Xamarin.Forms.Xaml.ReferenceExtension ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 645 , 29 ) ;
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _BindingExtension = new Xamarin.Forms.Xaml.BindingExtension ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 645 , 29 ) ;
                Xamarin.Forms.Xaml.ReferenceExtension _ReferenceExtension1;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _ReferenceExtension1 = new Xamarin.Forms.Xaml.ReferenceExtension ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 646 , 29 ) ;
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension1;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( _BindingExtension1 = new Xamarin.Forms.Xaml.BindingExtension ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 646 , 29 ) ;
                Alvevo.Arclight.Base.UI.Views.Templates.ShippingAddressItemView shippingAddresses;
                Xamarin.Forms.Xaml.Diagnostics . VisualDiagnostics . RegisterSourceInfo ( shippingAddresses = new Alvevo.Arclight.Base.UI.Views.Templates.ShippingAddressItemView ( ) , new System.Uri ( "Views/CustomerDetails.xaml" + ";assembly=Alvevo.Arclight.Base.UI" , System . UriKind . RelativeOrAbsolute ) , 644 , 26 ) ;
                Xamarin.Forms.Internals.NameScope _namescope = new Xamarin.Forms.Internals.NameScope ( );
                Xamarin.Forms.Internals.NameScope.SetNameScope ( shippingAddresses , _namescope );
                _BindingExtension.Path = "BindingContext.SelectedUserToViewInfo.IsUserAllowedToEditShippingAddresses";
                _ReferenceExtension.Name = "shippingAddresses";
                Xamarin.Forms.Xaml.ReferenceExtension referenceExtension = _ReferenceExtension;
                
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider ();
                var _IProvideValueTarget = new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider ( new object [] { _BindingExtension , shippingAddresses , }.Concat ( parentValues ).ToArray() , typeof(Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Source"), _namescope);
                serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IProvideValueTarget), _IProvideValueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), _IProvideValueTarget);
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider ix0 = serviceProvider;
                System.Type iType0 = typeof(Xamarin.Forms.Xaml.IXamlTypeResolver);
                Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver iXmlns0 = new Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver ();
                iXmlns0.Add( "" , "http://xamarin.com/schemas/2014/forms");
                iXmlns0.Add( "x" , "http://schemas.microsoft.com/winfx/2009/xaml");
                iXmlns0.Add( "b" , "clr-namespace:Alvevo.Arclight.Base.UI.Behaviors");
                iXmlns0.Add( "button" , "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                iXmlns0.Add( "border" , "clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms");
                iXmlns0.Add( "icons" , "clr-namespace:Alvevo.Arclight.Base.Core.Icons;assembly=Alvevo.Arclight.Base.Core");
                iXmlns0.Add( "itemVms" , "clr-namespace:Alvevo.Arclight.Base.Core.ItemViewModels;assembly=Alvevo.Arclight.Base.Core");
                iXmlns0.Add( "listview" , "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                iXmlns0.Add( "local" , "clr-namespace:Alvevo.Arclight.Base.UI.Elements");
                iXmlns0.Add( "models" , "clr-namespace:Alvevo.Arclight.Base.Core.Models.Alvevo;assembly=Alvevo.Arclight.Base.Core");
                iXmlns0.Add( "progressBar" , "clr-namespace:Syncfusion.XForms.ProgressBar;assembly=Syncfusion.SfProgressBar.XForms");
                iXmlns0.Add( "res" , "clr-namespace:Alvevo.Arclight.Base.UI.Resources");
                iXmlns0.Add( "sfmaps" , "clr-namespace:Syncfusion.SfMaps.XForms;assembly=Syncfusion.SfMaps.XForms");
                iXmlns0.Add( "segmentCollection" , "clr-namespace:System.Collections.Generic;assembly=netstandard");
                iXmlns0.Add( "sys" , "clr-namespace:System;assembly=netstandard");
                iXmlns0.Add( "templateSelector" , "clr-namespace:Alvevo.Arclight.Base.UI.DataTemplateSelectors");
                iXmlns0.Add( "templates" , "clr-namespace:Alvevo.Arclight.Base.UI.Views.Templates");
                iXmlns0.Add( "ffSvgLoading" , "clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms");
                iXmlns0.Add( "ffimageloading" , "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                iXmlns0.Add( "xct" , "http://xamarin.com/schemas/2020/toolkit");
                ix0.Add( iType0, new Xamarin.Forms.Xaml.Internals.XamlTypeResolver ( iXmlns0, typeof(y).GetTypeInfo().Assembly ) );
                serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IXmlLineInfoProvider), new Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new Xamarin.Forms.Xaml.XmlLineInfo(645,29)));
                var value = ((IMarkupExtension)referenceExtension).ProvideValue(serviceProvider);
                _BindingExtension.Source = value;
                var _valueString = ((IMarkupExtension<BindingBase>)_BindingExtension).ProvideValue(null);
                shippingAddresses.SetBinding(Alvevo.Arclight.Base.UI.Views.Templates.ShippingAddressItemView.AllowedToEditProperty, _valueString);
                _BindingExtension1.Path = "BindingContext.SelectedUserToViewInfo.UpdateOrDeleteCommand";
                _ReferenceExtension1.Name = "shippingAddresses";
                Xamarin.Forms.Xaml.ReferenceExtension referenceExtension1 = _ReferenceExtension1;
                
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider serviceProvider1 = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider ();
                var _IProvideValueTarget1 = new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider ( new object [] { _BindingExtension1 , shippingAddresses , }.Concat ( parentValues ).ToArray() , typeof(Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Source"), _namescope);
                serviceProvider1.Add(typeof(Xamarin.Forms.Xaml.IProvideValueTarget), _IProvideValueTarget1);
                serviceProvider1.Add(typeof(IReferenceProvider), _IProvideValueTarget1);
                Xamarin.Forms.Xaml.Internals.XamlServiceProvider ix01 = serviceProvider1;
                System.Type iType01 = typeof(Xamarin.Forms.Xaml.IXamlTypeResolver);
                Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver iXmlns01 = new Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver ();
                iXmlns01.Add( "" , "http://xamarin.com/schemas/2014/forms");
                iXmlns01.Add( "x" , "http://schemas.microsoft.com/winfx/2009/xaml");
                iXmlns01.Add( "b" , "clr-namespace:Alvevo.Arclight.Base.UI.Behaviors");
                iXmlns01.Add( "button" , "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                iXmlns01.Add( "border" , "clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms");
                iXmlns01.Add( "icons" , "clr-namespace:Alvevo.Arclight.Base.Core.Icons;assembly=Alvevo.Arclight.Base.Core");
                iXmlns01.Add( "itemVms" , "clr-namespace:Alvevo.Arclight.Base.Core.ItemViewModels;assembly=Alvevo.Arclight.Base.Core");
                iXmlns01.Add( "listview" , "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                iXmlns01.Add( "local" , "clr-namespace:Alvevo.Arclight.Base.UI.Elements");
                iXmlns01.Add( "models" , "clr-namespace:Alvevo.Arclight.Base.Core.Models.Alvevo;assembly=Alvevo.Arclight.Base.Core");
                iXmlns01.Add( "progressBar" , "clr-namespace:Syncfusion.XForms.ProgressBar;assembly=Syncfusion.SfProgressBar.XForms");
                iXmlns01.Add( "res" , "clr-namespace:Alvevo.Arclight.Base.UI.Resources");
                iXmlns01.Add( "sfmaps" , "clr-namespace:Syncfusion.SfMaps.XForms;assembly=Syncfusion.SfMaps.XForms");
                iXmlns01.Add( "segmentCollection" , "clr-namespace:System.Collections.Generic;assembly=netstandard");
                iXmlns01.Add( "sys" , "clr-namespace:System;assembly=netstandard");
                iXmlns01.Add( "templateSelector" , "clr-namespace:Alvevo.Arclight.Base.UI.DataTemplateSelectors");
                iXmlns01.Add( "templates" , "clr-namespace:Alvevo.Arclight.Base.UI.Views.Templates");
                iXmlns01.Add( "ffSvgLoading" , "clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms");
                iXmlns01.Add( "ffimageloading" , "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                iXmlns01.Add( "xct" , "http://xamarin.com/schemas/2020/toolkit");
                ix01.Add( iType01, new Xamarin.Forms.Xaml.Internals.XamlTypeResolver ( iXmlns01, typeof(y).GetTypeInfo().Assembly ) );
                serviceProvider1.Add(typeof(Xamarin.Forms.Xaml.IXmlLineInfoProvider), new Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new Xamarin.Forms.Xaml.XmlLineInfo(646,29)));
                var value1 = ((IMarkupExtension)referenceExtension1).ProvideValue(serviceProvider1);
                _BindingExtension1.Source = value1;
                var _valueString1 = ((IMarkupExtension<BindingBase>)_BindingExtension1).ProvideValue(null);
                shippingAddresses.SetBinding(Alvevo.Arclight.Base.UI.Views.Templates.ShippingAddressItemView.EditCommandProperty, _valueString1);
                return shippingAddresses;
            }
        }
    }
}
