using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using PokeIn.Comet;
using PokeIn;
using System.Runtime.CompilerServices;

namespace VisualJS.Web.Forms {
    public static class MessageBox {
        /// <summary>
        /// One entry per client ID while a message box is shown; the value is null when no callback
        /// was given. Every access locks this dictionary.
        /// </summary>
        internal static Dictionary<string, MessageBoxCallback> callbacksByHandler = new Dictionary<string, MessageBoxCallback>();

        internal static Color buttonBackColor = SystemColors.Control;
        /// <summary>
        /// Nastavi barvu tlačítek v message boxu
        /// </summary>
        public static Color ButtonBackgroundColor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return buttonBackColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                //Pokud dojde ke skutečné změně barev
                if (buttonBackColor != value) {
                    buttonBackColor = value;
                    //Odešle se JSON
                    CometWorker.SendToAll( JSON.Method( "mesb_bcolor", buttonBackColor.ToWebColor() ) );
                }
            }
        }
        internal static Color buttonTextColor = Color.Black;
        /// <summary>
        /// Nastavi barvu písma tlačítek v message boxu
        /// </summary>
        public static Color ButtonForeColor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return buttonTextColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                //Pokud dojde ke skutečné změně barev
                if (buttonTextColor != value) {
                    buttonTextColor = value;
                    //Odešle se JSON
                    CometWorker.SendToAll( JSON.Method( "mesb_fcolor", buttonTextColor.ToWebColor() ) );
                }
            }
        }

        internal static Color backColor = SystemColors.Control;
        /// <summary>
        /// Nastavi barvu ozadí dialogu v message boxu
        /// </summary>
        public static Color BackgroundColor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return backColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                //Pokud dojde ke skutečné změně barev
                if (backColor != value) {
                    backColor = value;
                    //Odešle se JSON
                    CometWorker.SendToAll( JSON.Method( "mesb_fbcolor", backColor.ToWebColor() ) );
                }
            }
        }
        internal static Color textColor = Color.Black;
        /// <summary>
        /// Nastavi barvu písma v wessage boxu
        /// </summary>
        public static Color ForeColor {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return textColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                //Pokud dojde ke skutečné změně barev
                if (textColor != value) {
                    textColor = value;
                    //Odešle se JSON
                    CometWorker.SendToAll( JSON.Method( "mesb_ffcolor", textColor.ToWebColor() ) );
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildHandlerScript(Form handler, string formName) {
            //Pokud se nastavuje instance formu pro která se barvy posílají
            if (handler.MessageBoxScriptSent) {
                return "";
            }
            //Pokud je jméno formu prázdné, není klient poslán
            if (handler.Name == "") {
                return "";
            }
            //Je nastavena instance pro kterou by se barvy poslaly
            handler.MessageBoxScriptSent = true;
            //Vytvoření řetězce
            string colors = "";
            //Pokud se změnila barva pozadí dialogu
            if (backColor != SystemColors.Control) {
                colors += ".fbcolor('" + backColor.ToWebColor() + "')";
            }
            //Pokud se změnila barva písma pozadí dialogu
            if (textColor != Color.Black) {
                colors += ".ffcolor('" + textColor.ToWebColor() + "')";
            }
            //Pokud se změnila barva pozadí tlačítek
            if (buttonBackColor != SystemColors.Control) {
                colors += ".bcolor('" + buttonBackColor.ToWebColor() + "')";
            }
            //Pokud se změnila barva písma tlačítek
            if (buttonTextColor != Color.Black) {
                colors += ".fcolor('" + buttonTextColor.ToWebColor() + "')";
            }
            //Pokud se nejedná o klienta jehož metody se mají přepsat
            if (formName == "") {
                return "window." + handler.Name + ".mesb" + colors;
            }
            return "var " + handler.Name + " = window." + formName + ".mesb" + colors;
        }

        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="message">Zpráva message boxu</param> 
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string message, Form handler) {
            Show("", message, MessageBoxIcons.Information, handler, MessageBoxType.Ok, null );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="message">Zpráva message boxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        /// <param name="callback">Metoda, která bude zavolána po zavření MessageBoxu</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string message, Form handler, MessageBoxCallback callback) {
            Show("", message, MessageBoxIcons.Information, handler, MessageBoxType.Ok, callback );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="message">Zpráva message boxu</param>
        /// <param name="icon">Typ ikony v MessageBoxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string message, MessageBoxIcons icon, Form handler) {
            Show("", message, icon, handler, MessageBoxType.Ok, null );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="title">Titulek MessageBoxu</param>
        /// <param name="message">Zpráva MessageBoxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        /// <param name="callback">Metoda, která bude zavolána po zavření MessageBoxu</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string title, string message, Form handler, MessageBoxCallback callback) {
            Show(title, message, MessageBoxIcons.Information, handler, MessageBoxType.Ok, callback );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="title">Titulek MessageBoxu</param>
        /// <param name="message">Zpráva MessageBoxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string title, string message, Form handler) {
            Show(title, message, MessageBoxIcons.Information, handler, MessageBoxType.Ok, null );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="title">Titulek MessageBoxu</param>
        /// <param name="message">Zpráva MessageBoxu</param>
        /// <param name="icon">Typ ikony v MessageBoxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string title, string message, MessageBoxIcons icon, Form handler) {
            Show(title, message, icon, handler, MessageBoxType.Ok, null );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="title">Titulek MessageBoxu</param>
        /// <param name="message">Zpráva MessageBoxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        /// <param name="type">Typ MessageBoxu (Zda má obsahovat pouze OK tlačítko nebo i Ano a Ne)</param>
        /// <param name="callback">Metoda, která bude zavolána po zavření MessageBoxu</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string title, string message, Form handler, MessageBoxType type, MessageBoxCallback callback) {
            Show(title, message, MessageBoxIcons.Information, handler, type, callback );
        }
        /// <summary>
        /// Zobrazí nový MessageBox pro handler
        /// Pozor! Pro každý PokeIn Handler je povoleno zobrazit pouzee jeden MessageBox
        /// </summary>
        /// <param name="title">Titulek MessageBoxu</param>
        /// <param name="message">Zpráva MessageBoxu</param>
        /// <param name="icon">Typ ikony v MessageBoxu</param>
        /// <param name="handler">Instance formuláře ke kterému má být MessageBox odeslán</param>
        /// <param name="type">Typ MessageBoxu (Zda má obsahovat pouze OK tlačítko nebo i Ano a Ne)</param>
        /// <param name="callback">Metoda, která bude zavolána po zavření MessageBoxu</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(string title, string message, MessageBoxIcons icon, Form handler, MessageBoxType type, MessageBoxCallback callback) {
            lock (callbacksByHandler) {
                //Pokud se pro handler již čeká na callback zprávy
                if (callbacksByHandler.ContainsKey(handler.ClientID)) {
                    if (callbacksByHandler[handler.ClientID] != null || callback == null) {
                        //Pokud se jedná o stejnou metodu, nepřepisuje se
                        if (callbacksByHandler[handler.ClientID] == callback || callback == null) {
                            return;
                        }
                        throw new Exception("There is already another messagebox assigned to this handler");
                    }
                }
                // Indexer assignment, so an existing null entry is overwritten where Add would
                // throw on the duplicate key.
                callbacksByHandler[handler.ClientID] = callback;
            }            
            // Done before JSON.Tidy so both forms of line break reach the client as "<br>".
            message = message.Replace("<br />", "<br>");
            // Sent outside the lock; the icon goes as its numeric enum value and the type as its
            // enum name.
            handler.SendToClient(BuildHandlerScript(handler,"") +
                ".show('" + JSON.Tidy(title) + "', '" + JSON.Tidy(message) + "', '" + type.ToString() + "', " + handler.Name + ", " +
                Convert.ToInt16(icon) + ", " + handler.Name + ")");
        }
        /// <summary>
        /// Zjistí, zda je ke klientovu formuláři zobrazen nějaký message box
        /// </summary>
        /// <param name="handler">Klientův formulář</param>
        /// <returns>Zda je message box aktivní</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMessageBoxActive(Form handler) {
            // True while the entry exists, even when it holds no callback.
            lock( callbacksByHandler) {
                return callbacksByHandler.ContainsKey( handler.ClientID );
            }
        }
        /// <summary>
        /// Deaktivuje message box pro daný formulář a vynuluje callback
        /// </summary>
        /// <param name="handler">Klientův formulář ke kterému byl message box zobrazen</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AbortMessageBox(Form handler) {
            lock( callbacksByHandler ) {
                // Only an active box is destroyed on the client; its callback is dropped without
                // being called.
                if (callbacksByHandler.ContainsKey( handler.ClientID )) {
                    callbacksByHandler.Remove( handler.ClientID );
                    handler.SendToClient( "mesb.destroy()" );
                }
            }
        }
    }
}
