namespace TelteZo.Desktop;

public partial class Form1 : Form
{
}
