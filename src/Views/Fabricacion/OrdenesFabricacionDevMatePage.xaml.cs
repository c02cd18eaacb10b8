/*
 * Shows the list of fabrication orders for material returns and reloads it through the view
 * model's LoadItemsCommand whenever the page appears or the refresh toolbar button is tapped.
 * Typing in the search bar narrows the list with a case-insensitive match on order number, article
 * description or article ID. The sender search bar is kept in a field so the filter predicate,
 * which only receives the item, can read the current text. Double-tapping an order opens a two-tab
 * detail page, each tab with its own view model built from that order and this page's Navigation.
 */
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrdenesFabricacionDevMatePage : ContentPage
	{
		/// <summary>
		/// Re-read from BindingContext before each load, so it follows whatever context is
		/// currently bound.
		/// </summary>
		OrdenFabricacionDevolucionMatViewModel viewModel;
		/// <summary>
		/// Null until the first text change, so the filter lets every order through until then.
		/// </summary>
		SearchBar searchBar;

		public OrdenesFabricacionDevMatePage()
		{
			InitializeComponent();
			BindingContext = new OrdenFabricacionDevolucionMatViewModel();
			viewModel = (OrdenFabricacionDevolucionMatViewModel)BindingContext;
			SetToolBarItems();
		}

		private void SetToolBarItems()
		{
			ToolbarItems.Clear();
			ToolbarItems.Add(GetRefreshToolBarItem());
		}

		ToolbarItem GetRefreshToolBarItem()
		{
			var refreshToolBarItem = new ToolbarItem
			{
				Text = "Actualizar",
				IconImageSource = new FontImageSource
				{
					FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
					Size = 30,
					Color = Color.White,
					Glyph = "\uf450"
				}
			};
			refreshToolBarItem.Clicked += RefreshToolBarItem_Clicked;
			return refreshToolBarItem;
		}

		#region Eventos de Toolbar
		void RefreshToolBarItem_Clicked(object sender, EventArgs e)
		{
			// Hides the empty-results panel before reloading so an earlier empty state is not left
			// showing.
			stkSinRegistros.IsVisible = false;
			viewModel = (OrdenFabricacionDevolucionMatViewModel)BindingContext;
			viewModel.LoadItemsCommand.Execute(null);
		}
		#endregion

		#region Método para el filtro por Nº de orden, Descripción o Artículo
		void OnFilterTextChanged(object sender, TextChangedEventArgs e)
		{
			searchBar = sender as SearchBar;
			// The list's DataSource can be null before items are bound, so filtering is skipped
			// then.
			if (listView.DataSource != null)
			{
				listView.DataSource.Filter = FilterOrdenes;
				listView.DataSource.RefreshFilter();
			}
		}

		//Metodo para filtrar los Ordenes
		private bool FilterOrdenes(object obj)
		{
			// Null text shows every order; otherwise both sides are lowercased, so "tor" matches
			// an NOrden of "TOR-12".
			if (searchBar == null || searchBar.Text == null)
			{
				return true;
			}
			var orden = obj as OrdenFabricacion;
			if ((orden.NOrden.ToLower().Contains(searchBar.Text.ToLower()) ||
			   (orden.DescArticulo.ToLower().Contains(searchBar.Text.ToLower())) ||
			   (orden.IDArticulo.ToLower().Contains(searchBar.Text.ToLower()))))
			{
				return true;
			}

			else
			{
				return false;
			}

		}
		#endregion

		protected override void OnAppearing()
		{
			base.OnAppearing();
			stkSinRegistros.IsVisible = false;
			viewModel = (OrdenFabricacionDevolucionMatViewModel)BindingContext;
			viewModel.LoadItemsCommand.Execute(null);
		}

		#region Eventos para navegar a la siguiente página
		/// <summary>
		/// Event for go to Order's Detail 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void listView_ItemDoubleTapped(object sender, ItemDoubleTappedEventArgs e)
		{
			try
			{
				// Only record rows carry an OrdenFabricacion; other row types are ignored.
				if (e.ItemType == ItemType.Record)
				{
					//Get Object from Gestures
					OrdenFabricacion item = (OrdenFabricacion)e.ItemData;
					// The HUD stays up until the push completes and is disposed when the using
					// block ends.
					using (var hud = new HUD("Cargando Orden de Fabricacion..."))
					{

						//Create the tabbed page for the order detail
						var ordenesTabbed = new TabbedPage
						{
							Title = "Detalle Orden Fabricacion",
						};

						var ordenFabDetalleP = new OrdenFabricacionDetallePage
						{
							BindingContext = new OrdenFabricacionViewModel(item) { Navigation = Navigation },
							Title = "Detalles"
						};

						var ordenMaterialesPreparadosDet = new OrdenFabricacionMaterialesDevPage
						{
							BindingContext = new OrdenFabricacionDevolucionMatViewModel(item) { Navigation = Navigation },
							Title = "Materiales Preparados"
						};

						// Tab order follows insertion, so "Detalles" is the first tab.
						ordenesTabbed.Children.Add(ordenFabDetalleP);
						ordenesTabbed.Children.Add(ordenMaterialesPreparadosDet);

						//Push the order detail page
						await Navigation.PushAsync(ordenesTabbed);
					}


				}
			}
			catch (Exception x)
			{
				// The error is reported to App Center before the message is shown to the user.
				Crashes.TrackError(x);
				await Application.Current.MainPage.DisplayAlert("Opps!! Error", x.Message, "OK");
			}
		}
		#endregion
	}
}
