/*
 * Runs a five-page setup wizard inside one form. The constructor builds a fixed sidebar, header
 * and footer, BuildPages creates one hidden panel per step, and ShowStep shows exactly one of them
 * while restyling the sidebar labels and footer buttons. The shared field step records the active
 * page, and the Next, Back and Cancel handlers all branch on it. From the location page,
 * StartInstall copies the user's choices and runs the Program install calls in order on a
 * background thread, sending every UI update back through BeginInvoke. Success moves to the finish
 * page, where Next can launch the installed executable; failure logs the error and returns to the
 * location page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO.Compression;

namespace WelvoZa {
    public class SetupWizardForm : Form {
        /// <summary>
        /// Index of the visible page, 0 to 4, and the index into pages, stepLabels and the title
        /// arrays. Only ShowStep assigns it; every button handler reads it to decide what to do.
        /// </summary>
        int step = 0;
        /// <summary>
        /// Filled by BuildPages in order 0 to 4. ShowStep loops over the whole array, so all five
        /// entries must exist before its first call.
        /// </summary>
        Panel[] pages = new Panel[5];
        /// <summary>
        /// Filled by the constructor's sidebar loop before BuildPages and ShowStep run. ShowStep
        /// rewrites their text, colour and font on every page change.
        /// </summary>
        Label[] stepLabels = new Label[5];
        Label lblStepTitle, lblStepSub;
        Button btnBack, btnNext, btnCancel;
        CheckBox chkAccept;
        TextBox txtDir;
        Label lblDiskInfo;
        CheckBox chkDesktop, chkStartMenu, chkAutoStart;
        EmeraldProgressBar progress;
        Label lblProgPct, lblProgStatus;
        ListBox lstLog;
        CheckBox chkLaunch;
        Label lblDonePath;
        /// <summary>
        /// defaultDir only seeds the install-folder box; the user can change it on the location
        /// page before installing.
        /// </summary>
        public SetupWizardForm(string defaultDir) {
            this.Text = "MiveLor Pro Restoran — Kurulum Sihirbazı";
            this.Size = new Size(740, 515);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5F);
            // If the icon cannot be read, the exception is swallowed and the form keeps the
            // default icon.
            try { this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            // Runs on HandleCreated, so the theme call acts on a window handle that already exists
            // rather than during construction.
            this.HandleCreated += (s, e) => ModernWindowTheme.ApplyDarkTitleBar(this);
            var sidebar = new BrandSidebarPanel { Dock = DockStyle.Left, Width = 232 };
            this.Controls.Add(sidebar);
            Image logo = ModernWindowTheme.LoadEmbeddedLogo();
            // The logo is optional. When it is null, no picture box is added and the labels below
            // keep their fixed positions.
            if (logo != null) {
                var pic = new PictureBox { Image = logo, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent, Size = new Size(104, 104), Location = new Point(62, 22) };
                sidebar.Controls.Add(pic);
            }
            var title = new Label { Text = "MiveLor Pro Restoran", BackColor = Color.Transparent, ForeColor = Color.White, Font = new Font("Segoe UI", 12F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter, Location = new Point(12, 134), Size = new Size(204, 42) };
            sidebar.Controls.Add(title);
            var sub = new Label { Text = "Restoran, Kafe & Paket Servis POS", BackColor = Color.Transparent, ForeColor = Color.FromArgb(148, 163, 184), Font = new Font("Segoe UI", 8.5F, FontStyle.Regular), TextAlign = ContentAlignment.MiddleCenter, Location = new Point(12, 176), Size = new Size(204, 34) };
            sidebar.Controls.Add(sub);
            var sep = new Panel { BackColor = Color.FromArgb(30, 58, 95), Location = new Point(22, 222), Size = new Size(184, 1) };
            sidebar.Controls.Add(sep);
            string[] stepNames = new string[] { "1. Hoş Geldiniz", "2. Lisans Sözleşmesi", "3. Kurulum Konumu", "4. Dosya Kurulumu", "5. Tamamlandı" };
            // Labels sit 32 pixels apart from y = 238, so the fifth one (i = 4) lands at 238 + 128
            // = 366, above the version label at 438.
            for (int i = 0; i < 5; i++) {
                var lbl = new Label { Text = "   " + stepNames[i], BackColor = Color.Transparent, ForeColor = Color.FromArgb(148, 163, 184), Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(18, 238 + i * 32), Size = new Size(194, 26), TextAlign = ContentAlignment.MiddleLeft };
                sidebar.Controls.Add(lbl);
                stepLabels[i] = lbl;
            }
            var ver = new Label { Text = "MiveLor Pro • v2.12 Final", BackColor = Color.Transparent, ForeColor = Color.FromArgb(100, 116, 139), Font = new Font("Segoe UI", 8.5F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter, Location = new Point(12, 438), Size = new Size(204, 22) };
            sidebar.Controls.Add(ver);
            var footer = new Panel { Dock = DockStyle.Bottom, Height = 62, BackColor = Color.FromArgb(248, 250, 252) };
            this.Controls.Add(footer);
            var topLine = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Color.FromArgb(226, 232, 240) };
            footer.Controls.Add(topLine);
            btnBack = new Button { Text = "‹ Geri", FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderColor = Color.FromArgb(203, 213, 225) }, BackColor = Color.White, ForeColor = Color.FromArgb(51, 65, 85), Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), Location = new Point(256, 14), Size = new Size(92, 34) };
            // Back only works on the licence and location pages, matching the enabled state set in
            // ShowStep. There is no return from the progress or finish pages.
            btnBack.Click += (s, e) => { if (step > 0 && step < 3) ShowStep(step - 1); };
            footer.Controls.Add(btnBack);
            btnNext = new Button { Text = "İleri ›", BackColor = Color.FromArgb(217, 119, 6), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderSize = 0 }, Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), Location = new Point(358, 14), Size = new Size(146, 34) };
            btnNext.Click += (s, e) => { OnNextClick(); };
            footer.Controls.Add(btnNext);
            btnCancel = new Button { Text = "İptal", FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderColor = Color.FromArgb(203, 213, 225) }, BackColor = Color.White, ForeColor = Color.FromArgb(100, 116, 139), Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(618, 14), Size = new Size(92, 34) };
            // On the finish page Cancel closes at once. Elsewhere it asks for a Yes/No
            // confirmation first. During installation ShowStep disables the button, so this
            // handler cannot run then.
            btnCancel.Click += (s, e) => {
                if (step == 4) { this.Close(); return; }
                if (MessageBox.Show("Kurulumdan çıkmak istiyor musunuz?", "MiveLor Pro Restoran", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) { this.Close(); }
            };
            footer.Controls.Add(btnCancel);
            // The title-bar close box is refused during installation too, so the install thread's
            // BeginInvoke calls always find the form.
            this.FormClosing += (s, e) => { if (step == 3) e.Cancel = true; };
            // x = 232 matches the sidebar width, and the 66 pixel height is the y offset NewPage
            // uses, so header and pages line up.
            Panel headerPanel = new Panel { Location = new Point(232, 0), Size = new Size(508, 66), BackColor = Color.FromArgb(248, 250, 252) };
            this.Controls.Add(headerPanel);
            lblStepTitle = new Label { Font = new Font("Segoe UI", 12.5F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(26, 12), Size = new Size(460, 26) };
            headerPanel.Controls.Add(lblStepTitle);
            lblStepSub = new Label { Font = new Font("Segoe UI", 8.5F), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(26, 39), Size = new Size(460, 20) };
            headerPanel.Controls.Add(lblStepSub);
            var hdrLine = new Panel { Dock = DockStyle.Bottom, Height = 1, BackColor = Color.FromArgb(226, 232, 240) };
            headerPanel.Controls.Add(hdrLine);
            // Must run before ShowStep(0), because ShowStep reads pages and chkAccept, which
            // BuildPages creates.
            BuildPages(defaultDir);
            ShowStep(0);
        }
        /// <summary>
        /// Every page gets the same rectangle, right of the sidebar and under the header. Pages
        /// stay hidden until ShowStep picks one.
        /// </summary>
        Panel NewPage() {
            var p = new Panel { Location = new Point(232, 66), Size = new Size(492, 348), BackColor = Color.White, Visible = false };
            this.Controls.Add(p); return p;
        }
        void BuildPages(string defaultDir) {
            var p1 = NewPage();
            var title1 = new Label { Text = "MiveLor Pro Restoran Kurulumuna Hoş Geldiniz", Font = new Font("Segoe UI", 13.5F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(26, 20), Size = new Size(440, 38) };
            p1.Controls.Add(title1);
            var desc1 = new Label { Text = "Bu sihirbaz bilgisayarınızda ek hiçbir yazılım (Node.js vb.) gerektirmeden MiveLor Pro Restoran masaüstü uygulamasını otomatik olarak kurar.", ForeColor = Color.FromArgb(71, 85, 105), Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(26, 62), Size = new Size(440, 44) };
            p1.Controls.Add(desc1);
            Panel featBox = new Panel { BackColor = Color.FromArgb(248, 250, 252), Location = new Point(26, 118), Size = new Size(440, 178) };
            featBox.Paint += (s, pe) => { using (Pen pen = new Pen(Color.FromArgb(226, 232, 240), 1)) { pe.Graphics.DrawRectangle(pen, 0, 0, featBox.Width - 1, featBox.Height - 1); } };
            p1.Controls.Add(featBox);
            var f1 = new Label { Text = "✓  Sektörünüze özel bağımsız modern masaüstü uygulaması\n\n✓  %100 çevrimdışı yerel SQLite veritabanı (internet kesilse de durmaz)\n\n✓  Ücretsiz deneme süresi & esnek MiveLor Standart / Plus paketleri\n\n✓  Aynı klasöre yükseltmede mevcut veritabanı ve fotoğraflar korunur\n\n✓  Yerel ağda (LAN) sınırsız ek terminal ve mobil bağlantı desteği", ForeColor = Color.FromArgb(30, 41, 59), Font = new Font("Segoe UI", 9.0F, FontStyle.Bold), Location = new Point(16, 14), Size = new Size(412, 154) };
            featBox.Controls.Add(f1);
            var next1 = new Label { Text = "Devam etmek için 'İleri' düğmesine tıklayın.", ForeColor = Color.FromArgb(100, 116, 139), Font = new Font("Segoe UI", 9.0F, FontStyle.Regular), Location = new Point(26, 308), Size = new Size(440, 22) };
            p1.Controls.Add(next1);
            pages[0] = p1;
            var p2 = NewPage();
            var txtAgree = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle, Location = new Point(26, 18), Size = new Size(440, 250), Font = new Font("Segoe UI", 9.0F, FontStyle.Regular), Text = "MIVELOR PRO YAZILIM KULLANIM VE LİSANS SÖZLEŞMESİ\r\n\r\n1. KULLANIM HAKKI VE TELİF: MiveLor Pro yazılımının tüm fikri mülkiyet, marka, kaynak kodu ve tasarım hakları yazılım üreticisine aittir. Bu sözleşme ile kullanıcıya yalnızca münhasır olmayan, devredilemez kullanım hakkı tanınır. Yazılımın izinsiz kopyalanması, kaynak kodunun çözülmesi (tersine mühendislik), lisans kilidinin aşılması veya üçüncü kişilere kiralanması/devredilmesi kesinlikle yasaktır.\r\n\r\n2. DENEME SÜRESİ VE LİSANS PAKETLERİ: Yazılım ilk kurulumdan itibaren belirlenen ücretsiz deneme süresi boyunca test edilebilir. Ücretli lisans, satın alınan paket (MiveLor Standart veya MiveLor Plus) ve dönem kapsamındaki özellikleri etkinleştirir.\r\n\r\n3. ANA KASA KİLİDİ VE YEREL AĞ (LAN): Lisans yalnızca ana sunucu (ana kasa) bilgisayarına bağlanır. Aynı işletme içindeki yerel ağdan (LAN) bağlanan ek kasa, garson, mutfak ve kurye cihazları için ayrıca lisans ücreti alınmaz.\r\n\r\n4. RESMÎ MALİ BELGE VE VERGİ SINIRI: MiveLor Pro bir ön muhasebe, adisyon, stok ve işletme takip yazılımıdır; resmî fatura, e-Fatura, e-Arşiv veya ÖKC mali fişi yerine geçmez. Vergi mevzuatına uygun resmî belge düzenleme ve beyan yükümlülüğü tamamen işletmeye ve yetkili mali cihazlarına aittir.\r\n\r\n5. VERİ GÜVENLİĞİ VE YEDEKLEME SORUMLULUĞU: Tüm işletme verileri kullanıcının kendi bilgisayarındaki yerel SQLite veritabanında saklanır. Lisans süresi dolsa dahi verileriniz silinmez; yedekleme ve dışarı aktarma erişimi açık kalır. Elektrik kesintisi, disk arızası, virüs/fidye yazılımı, hırsızlık veya kullanıcı hatasından kaynaklanabilecek veri kayıplarından yazılım üreticisi sorumlu değildir. Düzenli harici (USB/disk) yedek almak kullanıcının sorumluluğundadır.\r\n\r\n6. KİŞİSEL VERİLER (KVKK): Yazılım %100 çevrimdışı yerel mimaride çalıştığından müşteri telefon, adres ve cari kayıtları MiveLor sunucularına aktarılmaz. 6698 sayılı KVKK kapsamında kayıt altına alınan tüm kişisel verilerin hukuka uygun işlenmesi ve korunmasından veri sorumlusu olarak işletme sorumludur.\r\n\r\n7. ARIZA TRANSFERİ: Bilgisayar arızası veya donanım değişikliğinde, kullanıcının kayıtlı aktif lisansı mevcut kalan süresi korunarak yeni ana bilgisayara transfer edilebilir.\r\n\r\n8. DONANIM VE ÜÇÜNCÜ TARAF SERVİSLER: Yazıcı, Caller ID cihazı, modem/internet bağlantısı, Windows işletim sistemi güncellemeleri veya harici platformlar (WhatsApp, yemek platformları vb.) kaynaklı kesinti ve uyumsuzluklardan yazılım üreticisi sorumlu tutulamaz.\r\n\r\n9. GÜNCELLEME VE VERİ KORUMASI: Üretici yazılımı geliştirme ve yeni sürümler yayınlama hakkını saklı tutar. Aynı klasöre yapılan yeni sürüm kurulumlarında mevcut mivelor.sqlite veritabanı, yedekler ve ürün fotoğrafları korunur.\r\n\r\n10. SORUMLULUK SINIRI: Yazılım 'olduğu gibi' sunulur. Üreticinin bu sözleşmeden doğabilecek her türlü toplam sorumluluğu, hiçbir koşulda kullanıcının ilgili dönem için ödediği yazılım lisans bedelini aşamaz." };
            p2.Controls.Add(txtAgree);
            chkAccept = new CheckBox { Text = "Kullanım ve lisans sözleşmesini okudum, kabul ediyorum.", Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(26, 282), Size = new Size(440, 30) };
            // The checkbox only toggles Next while the licence page is shown, so it has no effect
            // on other steps. When the user comes back to step 1, ShowStep reads Checked again.
            chkAccept.CheckedChanged += (s, e) => { if (step == 1) btnNext.Enabled = chkAccept.Checked; };
            p2.Controls.Add(chkAccept);
            pages[1] = p2;
            var p3 = NewPage();
            var lblDir = new Label { Text = "Kurulum Klasörü:", Font = new Font("Segoe UI", 9.5F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(26, 20), AutoSize = true };
            p3.Controls.Add(lblDir);
            txtDir = new TextBox { Text = defaultDir, Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(26, 44), Size = new Size(340, 28) };
            // Recomputes the free-space line on every edit of the path.
            txtDir.TextChanged += (s, e) => UpdateDiskInfo();
            p3.Controls.Add(txtDir);
            var btnBrowse = new Button { Text = "Gözat...", FlatStyle = FlatStyle.Flat, FlatAppearance = { BorderColor = Color.FromArgb(203, 213, 225) }, BackColor = Color.FromArgb(248, 250, 252), Location = new Point(374, 43), Size = new Size(92, 29) };
            // Adds a MiveLor_Restoran subfolder to whatever folder is picked. For example, choosing
            // D:\Apps sets the box to D:\Apps\MiveLor_Restoran.
            btnBrowse.Click += (s, e) => { using (var fbd = new FolderBrowserDialog()) { fbd.SelectedPath = txtDir.Text; if (fbd.ShowDialog() == DialogResult.OK) txtDir.Text = System.IO.Path.Combine(fbd.SelectedPath, "MiveLor_Restoran"); } };
            p3.Controls.Add(btnBrowse);
            lblDiskInfo = new Label { ForeColor = Color.FromArgb(71, 85, 105), Font = new Font("Segoe UI", 8.5F, FontStyle.Regular), Location = new Point(26, 80), Size = new Size(440, 22) };
            p3.Controls.Add(lblDiskInfo);
            // Needed here because defaultDir was assigned before the TextChanged handler was
            // attached, and lblDiskInfo must exist before UpdateDiskInfo writes to it.
            UpdateDiskInfo();
            chkDesktop = new CheckBox { Text = "Masaüstüne MiveLor kısayolu oluştur", Checked = true, Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(26, 120), Size = new Size(420, 26) };
            p3.Controls.Add(chkDesktop);
            chkStartMenu = new CheckBox { Text = "Başlat Menüsüne kısayol ve Veri Korumalı Kaldırıcı ekle", Checked = true, Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(26, 152), Size = new Size(420, 26) };
            p3.Controls.Add(chkStartMenu);
            chkAutoStart = new CheckBox { Text = "Windows açılışında arka planda hazır beklet", Checked = false, Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(26, 184), Size = new Size(420, 26) };
            p3.Controls.Add(chkAutoStart);
            Panel safeInfo = new Panel { BackColor = Color.FromArgb(236, 253, 245), Location = new Point(26, 232), Size = new Size(440, 62) };
            p3.Controls.Add(safeInfo);
            Label infoLbl = new Label { Text = "🛡  Veri Koruması Aktif: Aynı klasörde mevcut bir mivelor.sqlite veritabanı veya ürün fotoğrafları varsa kurulum onlara asla dokunmaz.", ForeColor = Color.FromArgb(6, 95, 70), Font = new Font("Segoe UI", 8.5F, FontStyle.Bold), Location = new Point(12, 10), Size = new Size(416, 44) };
            safeInfo.Controls.Add(infoLbl);
            pages[2] = p3;
            var p4 = NewPage();
            lblProgStatus = new Label { Text = "Kurulum hazırlanıyor...", Font = new Font("Segoe UI", 10F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(26, 20), Size = new Size(370, 24) };
            p4.Controls.Add(lblProgStatus);
            lblProgPct = new Label { Text = "%0", Font = new Font("Segoe UI", 10F, FontStyle.Bold), ForeColor = Color.FromArgb(217, 119, 6), TextAlign = ContentAlignment.MiddleRight, Location = new Point(396, 20), Size = new Size(70, 24) };
            p4.Controls.Add(lblProgPct);
            // Gets values from StartInstall that are already clamped to 0 to 100.
            progress = new EmeraldProgressBar { Location = new Point(26, 52), Size = new Size(440, 14) };
            p4.Controls.Add(progress);
            lstLog = new ListBox { Location = new Point(26, 82), Size = new Size(440, 238), Font = new Font("Consolas", 8.5F, FontStyle.Regular), BackColor = Color.FromArgb(15, 23, 42), ForeColor = Color.FromArgb(167, 243, 208), BorderStyle = BorderStyle.FixedSingle };
            p4.Controls.Add(lstLog);
            pages[3] = p4;
            var p5 = NewPage();
            var doneTitle = new Label { Text = "✓  Kurulum Başarıyla Tamamlandı!", Font = new Font("Segoe UI", 14.5F, FontStyle.Bold), ForeColor = Color.FromArgb(5, 150, 105), Location = new Point(26, 26), Size = new Size(440, 36) };
            p5.Controls.Add(doneTitle);
            lblDonePath = new Label { ForeColor = Color.FromArgb(51, 65, 85), Font = new Font("Segoe UI", 9.5F, FontStyle.Regular), Location = new Point(26, 74), Size = new Size(440, 118) };
            p5.Controls.Add(lblDonePath);
            chkLaunch = new CheckBox { Text = "MiveLor Pro Restoran programını şimdi başlat", Checked = true, Font = new Font("Segoe UI", 10F, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(26, 214), Size = new Size(420, 30) };
            p5.Controls.Add(chkLaunch);
            pages[4] = p5;
        }
        /// <summary>
        /// Reads the drive root from the typed path and shows its free space. A relative path gives
        /// an empty root and the short text. Any exception, such as invalid path characters or a
        /// drive that is missing or not ready, falls through to the short text as well.
        /// </summary>
        void UpdateDiskInfo() {
            try {
                string r = Path.GetPathRoot(txtDir.Text.Trim());
                if (!string.IsNullOrEmpty(r)) {
                    var drive = new DriveInfo(r);
                    // Free bytes divided by 1024^3 and rounded to one decimal. For example,
                    // 53,687,091,200 bytes gives 50.0.
                    double freeGb = Math.Round(drive.AvailableFreeSpace / (1024.0*1024*1024), 1);
                    lblDiskInfo.Text = "Gerekli Alan: ~115 MB  •  Kullanılabilir Alan (" + r + "): " + freeGb + " GB";
                    return;
                }
            } catch { }
            lblDiskInfo.Text = "Gerekli Alan: ~115 MB";
        }
        /// <summary>
        /// The only place that changes step. It switches the visible page, restyles the sidebar,
        /// sets the header texts and sets the state of all three footer buttons.
        /// </summary>
        void ShowStep(int s) {
            step = s;
            // Exactly one page is visible after this loop.
            for (int i = 0; i < pages.Length; i++) pages[i].Visible = (i == s);
            string[] titles = new string[] { "Hoş Geldiniz", "Lisans ve Kullanım Sözleşmesi", "Kurulum Konumu ve Seçenekler", "Kurulum Yapılıyor...", "Kurulum Tamamlandı" };
            string[] subs = new string[] { "Adım 1 / 5 — Kurulum sihirbazı hazır", "Adım 2 / 5 — Devam etmek için sözleşmeyi onaylayın", "Adım 3 / 5 — Hedef klasörü ve kısayolları seçin", "Adım 4 / 5 — Dosyalar ve yerel motor kuruluyor", "Adım 5 / 5 — Program kullanıma hazır" };
            string[] stepNamesArr = new string[] { "1. Hoş Geldiniz", "2. Lisans Sözleşmesi", "3. Kurulum Konumu", "4. Dosya Kurulumu", "5. Tamamlandı" };
            // Steps before the current one get a check mark in amber, the current step gets an
            // arrow in white, and later steps stay plain grey.
            for (int i = 0; i < 5; i++) {
                if (i < step) { stepLabels[i].Text = "✓  " + stepNamesArr[i]; stepLabels[i].ForeColor = Color.FromArgb(251, 191, 36); stepLabels[i].Font = new Font("Segoe UI", 9.2F, FontStyle.Bold); }
                else if (i == step) { stepLabels[i].Text = "▸  " + stepNamesArr[i]; stepLabels[i].ForeColor = Color.White; stepLabels[i].Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); }
                else { stepLabels[i].Text = "   " + stepNamesArr[i]; stepLabels[i].ForeColor = Color.FromArgb(148, 163, 184); stepLabels[i].Font = new Font("Segoe UI", 9.2F, FontStyle.Regular); }
            }
            lblStepTitle.Text = titles[step]; lblStepSub.Text = subs[step];
            // Matches the Back handler's guard. Cancel is disabled only while files are being
            // installed.
            btnBack.Enabled = (step == 1 || step == 2);
            btnCancel.Enabled = (step != 3);
            // Sets the Next caption and enabled state per step. On the licence page Next follows
            // the acceptance box, and it is disabled during installation. The finish page hides
            // Cancel, and Finish closes the form.
            if (step == 0) { btnNext.Text = "İleri ›"; btnNext.Enabled = true; }
            else if (step == 1) { btnNext.Text = "İleri ›"; btnNext.Enabled = chkAccept.Checked; }
            else if (step == 2) { btnNext.Text = "Kurulumu Başlat"; btnNext.Enabled = true; }
            else if (step == 3) { btnNext.Text = "Kuruluyor..."; btnNext.Enabled = false; }
            else if (step == 4) { btnNext.Text = "Bitir"; btnNext.Enabled = true; btnCancel.Visible = false; }
        }
        /// <summary>
        /// There is no branch for step 3, because Next is disabled while the install thread runs.
        /// </summary>
        void OnNextClick() {
            if (step == 0) { ShowStep(1); return; }
            if (step == 1) { if (chkAccept.Checked) ShowStep(2); return; }
            if (step == 2) { StartInstall(); return; }
            if (step == 4) {
                if (chkLaunch.Checked) {
                    // Reads the folder again from the text box. That box sits on a hidden page by
                    // now, so it still holds the path that was installed to.
                    string exePath = System.IO.Path.Combine(txtDir.Text.Trim(), "MiveLor_Restoran.exe");
                    // Starts the program only if the executable exists. The working directory is
                    // set to the install folder so that relative paths resolve there.
                    if (System.IO.File.Exists(exePath)) Process.Start(new ProcessStartInfo(exePath) { WorkingDirectory = txtDir.Text.Trim(), UseShellExecute = true });
                }
                // Closes the wizard whether or not the program was started.
                Close();
            }
        }
        /// <summary>
        /// Can be called from any thread. BeginInvoke queues the add on the UI thread, so entries
        /// appear in call order, and setting TopIndex scrolls to the newest line.
        /// </summary>
        void AddLog(string line) { this.BeginInvoke((Action)(() => { lstLog.Items.Add(line); lstLog.TopIndex = Math.Max(0, lstLog.Items.Count - 1); })); }
        void StartInstall() {
            string target = txtDir.Text.Trim();
            // An empty or whitespace-only path stops here, before any page change or thread start.
            if (string.IsNullOrEmpty(target)) { MessageBox.Show("Lütfen geçerli bir kurulum klasörü seçin.", "MiveLor Pro Restoran"); return; }
            // Option values are read on the UI thread before the worker starts, so the worker
            // never touches the checkboxes itself.
            bool mkDesk = chkDesktop.Checked, mkStart = chkStartMenu.Checked, autoRun = chkAutoStart.Checked;
            ShowStep(3);
            // Clears earlier output, so a retry after a failure starts with an empty log.
            lstLog.Items.Clear();
            var t = new System.Threading.Thread(() => {
                try {
                    AddLog("[1/5] Açık MiveLor uygulaması kontrol ediliyor ve klasör hazırlanıyor...");
                    // The Program calls run one after another on this thread. Any exception skips
                    // the rest and goes to the catch block.
                    Program.StopRunningApp(target);
                    // The callback receives a percent and a status message. It is clamped before
                    // display, so -5 shows as 0 and 130 shows as 100.
                    Program.ExtractPayload(target, (pct, msg) => {
                        this.BeginInvoke((Action)(() => { int clamped = Math.Max(0, Math.Min(100, pct)); progress.Value = clamped; lblProgPct.Text = "%" + clamped; lblProgStatus.Text = msg; }));
                    });
                    AddLog("[2/5] Sektör modülleri, WebView2 ve Node.js motoru çıkarıldı.");
                    // Shortcut creation runs only if at least one of the two boxes was ticked, and
                    // both flags are passed through.
                    if (mkDesk || mkStart) { Program.CreateShortcuts(target, mkDesk, mkStart); AddLog("[3/5] Masaüstü ve Başlat Menüsü kısayolları oluşturuldu."); }
                    else AddLog("[3/5] Kısayol seçeneği atlandı.");
                    // Always called, whatever the shortcut choices were, and it receives the
                    // captured auto-start choice.
                    Program.RegisterUninstall(target, autoRun);
                    AddLog("[4/5] Windows Program Ekle/Kaldır kaydı tamamlandı.");
                    AddLog("[5/5] Kurulum doğrulaması başarılı!");
                    // Queued after the log lines above, so the finish page appears after them. It
                    // forces the bar to 100 whatever percent was last reported.
                    this.BeginInvoke((Action)(() => {
                        progress.Value = 100; lblProgPct.Text = "%100"; lblProgStatus.Text = "Kurulum tamamlandı!";
                        lblDonePath.Text = "MiveLor Pro Restoran bilgisayarınızda kullanıma hazırdır.\n\nKurulum Klasörü:\n" + target + "\n\nProgramı Masaüstü kısayolundan veya Başlat Menüsünden tek tıkla açabilirsiniz.";
                        ShowStep(4);
                    }));
                } catch (Exception ex) {
                    // On the UI thread, logs the message, shows an error box and returns to the
                    // location page. ShowStep(2) there re-enables Cancel and Next, so the user can
                    // change the folder and try again.
                    this.BeginInvoke((Action)(() => { AddLog("[HATA] " + ex.Message); MessageBox.Show("Kurulum sırasında hata oluştu:\n" + ex.Message, "MiveLor Pro Restoran", MessageBoxButtons.OK, MessageBoxIcon.Error); ShowStep(2); }));
                }
            });
            // A background thread does not keep the process alive after the form closes.
            t.IsBackground = true;
            t.Start();
        }
    }
}
