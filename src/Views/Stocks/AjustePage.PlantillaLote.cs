/*
 * Builds the row view, in code, for a list of lot lines. Each row shows a bold "Ubicacion:"
 * caption above a horizontal pair of "Lote:" and "Cantidad:" captions. The value spans are bound
 * to the IDUbicacion, Lote and Cantidad properties of whatever object becomes the row's binding
 * context. The method is static and builds a new view tree on every call, so each row gets its own
 * controls. The outer grid has a star row for the content and a one-unit absolute row that holds a
 * thin frame, which serves as the divider between rows.
 */
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    public partial class AjustePage : ContentPage
    {
        private static View LoadItemTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = {

                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }

                }
            };

            // There are three columns: a fixed 5-unit strip on the left, a star column that takes
            // the text block, and an auto column. Nothing is placed in the auto column, so it
            // takes no width.
            var gridContenido = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = {

                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }

                }
            };

            // This text block goes in column 1. The 15-unit left padding and the centered vertical
            // alignment keep the labels clear of the 5-unit strip and centered in the row's
            // height.
            var gridDatos = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(15, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = {

                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }

                }
            };
            Grid.SetColumn(gridDatos, 1);

            var gridTextos = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The texts go in the second, auto-sized row, so the first star row stays empty above
            // them.
            Grid.SetRow(gridTextos, 1);

            var stack = new StackLayout();

            var formattedTextUbicacion = new FormattedString();
            formattedTextUbicacion.Spans.Add(new Span { Text = "Ubicacion: ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            var spanUbicacion = new Span { FontSize = 16 };
            // Only the second span is bound. The first span holds the fixed bold caption, so the
            // row reads caption then value.
            spanUbicacion.SetBinding(Span.TextProperty, new Binding("IDUbicacion"));
            formattedTextUbicacion.Spans.Add(spanUbicacion);
            var lblUbicacion = new Label { FormattedText = formattedTextUbicacion };
            stack.Children.Add(lblUbicacion);

            var stackLoteCantidad = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var formattedTextLote = new FormattedString();
            formattedTextLote.Spans.Add(new Span { Text = "Lote: ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            var spanLote = new Span { FontSize = 16 };
            spanLote.SetBinding(Span.TextProperty, new Binding("Lote"));
            formattedTextLote.Spans.Add(spanLote);
            var lblLote = new Label { FormattedText = formattedTextLote };
            stackLoteCantidad.Children.Add(lblLote);

            var formattedTextCantidad = new FormattedString();
            formattedTextCantidad.Spans.Add(new Span { Text = "Cantidad: ", FontAttributes = FontAttributes.Bold, FontSize = 16 });
            var spanCantidad = new Span { FontSize = 16 };
            spanCantidad.SetBinding(Span.TextProperty, new Binding("Cantidad"));
            formattedTextCantidad.Spans.Add(spanCantidad);
            var lblCantidad = new Label { FormattedText = formattedTextCantidad };
            stackLoteCantidad.Children.Add(lblCantidad);

            stack.Children.Add(stackLoteCantidad);
            gridTextos.Children.Add(stack);
            gridDatos.Children.Add(gridTextos);

            var gridInferior = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(gridInferior, 2);
            gridDatos.Children.Add(gridInferior);

            gridContenido.Children.Add(gridDatos);
            grid.Children.Add(gridContenido);

            // This one-unit-high frame sits in the outer grid's absolute second row and draws a
            // light grey line under the content.
            var separador = new Frame
            {
                OutlineColor = Color.FromRgb(228, 228, 228),
                HasShadow = true,
                HeightRequest = 1
            };
            Grid.SetRow(separador, 1);
            grid.Children.Add(separador);

            return grid;
        }
    }
}
