/*
 * Holds one billing row for display: patient, amount, test and doctor values sit in plain
 * properties, while seven color properties raise PropertyChanged when assigned, so a bound view
 * can recolor fields of an existing row.
 */
using MySqlConnector;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using LABMAS_APP;
using Microsoft.Maui.Dispatching;
namespace LABMAS_APP;

public class loadbilling : INotifyPropertyChanged
{
  /// <summary>
  /// These auto-properties raise no change notification, so set them before the row is bound; later
  /// edits will not refresh a bound view.
  /// </summary>
  public int recno { get; set; }
  public string Name { get; set; }
  public string Gender { get; set; }
  public string Age { get; set; }
  public decimal Total { get; set; }
  public decimal Disc { get; set; }
  public decimal Net { get; set; }
  public decimal Paid { get; set; }
  public decimal Dues { get; set; }
  public string Test { get; set; }
  public string Doctor { get; set; }
  public string Refer { get; set; }
  /// <summary>
  /// Each color starts as black until a caller assigns another.
  /// </summary>
  private Microsoft.Maui.Graphics.Color _c1 = Microsoft.Maui.Graphics.Colors.Black;
  /// <summary>
  /// The setter notifies on every assignment, even when the new color equals the old one.
  /// </summary>
  public Microsoft.Maui.Graphics.Color C1Color { get => _c1; set { _c1 = value; OnChanged(); } }
  private Microsoft.Maui.Graphics.Color _c2 = Microsoft.Maui.Graphics.Colors.Black;
  public Microsoft.Maui.Graphics.Color C2Color { get => _c2; set { _c2 = value; OnChanged(); } }
  private Microsoft.Maui.Graphics.Color _c3 = Microsoft.Maui.Graphics.Colors.Black;
  public Microsoft.Maui.Graphics.Color C3Color { get => _c3; set { _c3 = value; OnChanged(); } }
  private Microsoft.Maui.Graphics.Color _c4 = Microsoft.Maui.Graphics.Colors.Black;
  public Microsoft.Maui.Graphics.Color C4Color { get => _c4; set { _c4 = value; OnChanged(); } }
  private Microsoft.Maui.Graphics.Color _c5 = Microsoft.Maui.Graphics.Colors.Black;
  public Microsoft.Maui.Graphics.Color C5Color { get => _c5; set { _c5 = value; OnChanged(); } }
  private Microsoft.Maui.Graphics.Color _c6 = Microsoft.Maui.Graphics.Colors.Black;
  public Microsoft.Maui.Graphics.Color C6Color { get => _c6; set { _c6 = value; OnChanged(); } }
  private Microsoft.Maui.Graphics.Color _c7 = Microsoft.Maui.Graphics.Colors.Black;
  public Microsoft.Maui.Graphics.Color C7Color { get => _c7; set { _c7 = value; OnChanged(); } }
  #region UIColorBind
  public event PropertyChangedEventHandler PropertyChanged;
  /// <summary>
  /// CallerMemberName fills p with the calling property's name, so setting C3Color raises the event
  /// with "C3Color".
  /// </summary>
  void OnChanged([System.Runtime.CompilerServices.CallerMemberName] string p = null)
  { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p)); }
  #endregion UIColorBind

}
