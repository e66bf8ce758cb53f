/*
 * Fills the shared T translation table with the UI texts the launcher and its password box look up
 * by key. LoadTranslations registers eight keys, each in the same seventeen language codes and in
 * the same order, through one T.addTranslation call per language and key. Nothing is read back
 * here. Which text is shown depends on the language Program sets and on how T resolves a code, so
 * LoadTranslations has to run before any T.getText call, as Main does.
 */
using System;
using USharpShared;

namespace ConfiguratorLauncher
{
    /// <summary>
    /// Holds no state besides one static field. Its single method only writes into T, so calling it
    /// again repeats the same registrations.
    /// </summary>
    public class ResourceStringLoader
    {
        private static string sourceMD5 = "c108d4264660f4a2778a66a63e137300";

        /// <summary>
        /// Each call takes a language code, a key and a text. The codes mix neutral cultures such
        /// as "en" with specific ones such as "nl-BE" and "zh-CN". Adding a language therefore
        /// means one more call under each of the eight keys. The key is repeated in every call, so
        /// a misspelt key registers that language's text under a different key.
        /// </summary>
        public static void LoadTranslations()
        {
			// Translations
            T.addTranslation("en","STR_CANCEL","Cancel");
            T.addTranslation("it","STR_CANCEL","Annulla");
            T.addTranslation("nl","STR_CANCEL","Annuleren");
            T.addTranslation("nl-BE","STR_CANCEL","Annuleren");
            T.addTranslation("fr","STR_CANCEL","Annuler");
            T.addTranslation("es","STR_CANCEL","Cancelar");
            T.addTranslation("de","STR_CANCEL","Stornieren");
            T.addTranslation("ru","STR_CANCEL","Отменить");
            T.addTranslation("cs","STR_CANCEL","Zrušení");
            T.addTranslation("he","STR_CANCEL","בטל");
            T.addTranslation("pl","STR_CANCEL","Anuluj");
            T.addTranslation("pt","STR_CANCEL","Cancelar");
            T.addTranslation("sl","STR_CANCEL","PrekličI");
            T.addTranslation("tr","STR_CANCEL","İptal etmek");
            T.addTranslation("zh-CN","STR_CANCEL","取消");
            T.addTranslation("zh-HK","STR_CANCEL","取消");
            T.addTranslation("zh-TW","STR_CANCEL","取消");
            // Used as the caption of both message boxes Program shows, for the wrong-password case
            // and the missing-configurator case.
            T.addTranslation("en","STR_ERROR","Error");
            T.addTranslation("it","STR_ERROR","Errore");
            T.addTranslation("nl","STR_ERROR","Fout");
            T.addTranslation("nl-BE","STR_ERROR","Fout");
            T.addTranslation("fr","STR_ERROR","Erreur");
            T.addTranslation("es","STR_ERROR","Error");
            T.addTranslation("de","STR_ERROR","Error");
            T.addTranslation("ru","STR_ERROR","Ошибка");
            T.addTranslation("cs","STR_ERROR","Chyba");
            T.addTranslation("he","STR_ERROR","שגיאה");
            T.addTranslation("pl","STR_ERROR","Błąd");
            T.addTranslation("pt","STR_ERROR","Erro");
            T.addTranslation("sl","STR_ERROR","Napaka");
            T.addTranslation("tr","STR_ERROR","Hata");
            T.addTranslation("zh-CN","STR_ERROR","错误");
            T.addTranslation("zh-HK","STR_ERROR","錯誤");
            T.addTranslation("zh-TW","STR_ERROR","錯誤");
            // Like STR_CANCEL, this is a short button text. Several languages keep the plain "Ok",
            // while others use a translated word.
            T.addTranslation("en","STR_OK","Ok");
            T.addTranslation("it","STR_OK","Ok");
            T.addTranslation("nl","STR_OK","Ok");
            T.addTranslation("nl-BE","STR_OK","Ok");
            T.addTranslation("fr","STR_OK","D'accord");
            T.addTranslation("es","STR_OK","Ok");
            T.addTranslation("de","STR_OK","Ok");
            T.addTranslation("ru","STR_OK","OK");
            T.addTranslation("cs","STR_OK","Ok");
            T.addTranslation("he","STR_OK","בסדר");
            T.addTranslation("pl","STR_OK","Dobrze");
            T.addTranslation("pt","STR_OK","Está bem");
            T.addTranslation("sl","STR_OK","V redu");
            T.addTranslation("tr","STR_OK","Tamam");
            T.addTranslation("zh-CN","STR_OK","好");
            T.addTranslation("zh-HK","STR_OK","好");
            T.addTranslation("zh-TW","STR_OK","好");
            // Main shows this text whenever the version check returns an empty string. The check
            // gives no other signal, which is why the text names both a damaged file and a wrong
            // password. Each text is built from two literals joined with +. The first literal ends
            // with a space, which keeps the two sentences apart; without it they would run
            // together.
            T.addTranslation("en","STR_SECURITY_ERROR",
					"Unable to tell the version of this configuration file. " +
					"Either the file is corrupted, or you are using a wrong password.");
            T.addTranslation("it","STR_SECURITY_ERROR",
					"Impossibile determinare la versione di qusto file. " +
					"Il file potrebbe essere corrotto, oppure la password usata non è corretta.");
            T.addTranslation("nl","STR_SECURITY_ERROR",
					"Kan de versie van dit bestand niet bepalen. " +
					"Het bestand is mogelijk beschadigd of het gebruikte wachtwoord is onjuist.");
            T.addTranslation("nl-BE","STR_SECURITY_ERROR",
					"Kan de versie van dit bestand niet bepalen. " +
					"Het bestand is mogelijk beschadigd of het gebruikte wachtwoord is onjuist.");
            T.addTranslation("fr","STR_SECURITY_ERROR",
					"Impossible de déterminer la version de ce fichier. " +
					"Le fichier est peut-être corrompu ou le mot de passe utilisé est incorrect.");
            T.addTranslation("es","STR_SECURITY_ERROR",
					"No se puede determinar la versión de este archivo. " +
					"El archivo puede estar dañado o la contraseña utilizada es incorrecta.");
            T.addTranslation("de","STR_SECURITY_ERROR",
					"Die Version dieser Datei kann nicht ermittelt werden. " +
					"Die Datei ist möglicherweise beschädigt oder das verwendete Kennwort ist falsch.");
            T.addTranslation("ru","STR_SECURITY_ERROR",
					"Невозможно определить версию этого файла. " +
					"Возможно, файл поврежден или используется неверный пароль.");
            T.addTranslation("cs","STR_SECURITY_ERROR",
					"Nelze určit verzi tohoto souboru. " +
					"Soubor může být poškozený nebo je použité heslo nesprávné.");
            T.addTranslation("he","STR_SECURITY_ERROR",
					"לא ניתן לקבוע את גרסת הקובץ הזה. " +
					"הקובץ עלול להיות פגום, או שהסיסמה בה נעשה שימוש שגויה.");
            T.addTranslation("pl","STR_SECURITY_ERROR",
					"Nie można określić wersji tego pliku. " +
					"Plik może być uszkodzony lub użyte hasło jest nieprawidłowe.");
            T.addTranslation("pt","STR_SECURITY_ERROR",
					"Não foi possível determinar a versão deste arquivo. " +
					"O arquivo pode estar corrompido ou a senha usada está incorreta.");
            T.addTranslation("sl","STR_SECURITY_ERROR",
					"Različice te datoteke ni mogoče določiti. " +
					"Datoteka je morda poškodovana ali uporabljeno geslo ni pravilno.");
            T.addTranslation("tr","STR_SECURITY_ERROR",
					"Bu dosyanın sürümü belirlenemiyor. " +
					"Dosya bozulmuş olabilir veya kullanılan şifre yanlış.");
            T.addTranslation("zh-CN","STR_SECURITY_ERROR",
					"无法确定此文件的版本。 " +
					"该文件可能已损坏，或者使用的密码不正确。");
            T.addTranslation("zh-HK","STR_SECURITY_ERROR",
					"無法確定此文件的版本。 " +
					"該文件可能已損壞，或者使用的密碼不正確。");
            T.addTranslation("zh-TW","STR_SECURITY_ERROR",
					"無法確定此文件的版本。 " +
					"該文件可能已損壞，或者使用的密碼不正確。");
            // Becomes the title of the password box that Main builds, together with
            // STR_DESCRIPTION as its prompt line.
            T.addTranslation("en","STR_TITLE","Open NorviDor Configuration File");
            T.addTranslation("it","STR_TITLE","Apri Configurazione NorviDor");
            T.addTranslation("nl","STR_TITLE","Open NorviDor-configuratie");
            T.addTranslation("nl-BE","STR_TITLE","Open NorviDor-configuratie");
            T.addTranslation("fr","STR_TITLE","Ouvrir la configuration NorviDor");
            T.addTranslation("es","STR_TITLE","Configuración de NorviDor abierta");
            T.addTranslation("de","STR_TITLE","Öffnen Sie die NorviDor-Konfiguration");
            T.addTranslation("ru","STR_TITLE","Откройте конфигурацию NorviDor");
            T.addTranslation("cs","STR_TITLE","Otevřete konfiguraci NorviDor");
            T.addTranslation("he","STR_TITLE","פתח את תצורת NorviDor");
            T.addTranslation("pl","STR_TITLE","Otwórz konfigurację NorviDor");
            T.addTranslation("pt","STR_TITLE","Abra a configuração NorviDor");
            T.addTranslation("sl","STR_TITLE","Odprite NorviDor Configuration");
            T.addTranslation("tr","STR_TITLE","NorviDor Yapılandırmasını Açın");
            T.addTranslation("zh-CN","STR_TITLE","打开NorviDor配置");
            T.addTranslation("zh-HK","STR_TITLE","打開NorviDor配置");
            T.addTranslation("zh-TW","STR_TITLE","打開NorviDor配置");
            // The prompt under the title in the password box. Where a text is split over two
            // literals, the joining space sits at the end of the first part or, as in the "es"
            // entry, at the start of the second; dropping it would join two words.
            T.addTranslation("en","STR_DESCRIPTION","Please installer password to " +
					"decrypt file");
            T.addTranslation("it","STR_DESCRIPTION","Inserire la password per " +
					"decodificare il file");
            T.addTranslation("nl","STR_DESCRIPTION","Voer het wachtwoord in om het " +
					"bestand te decoderen");
            T.addTranslation("nl-BE","STR_DESCRIPTION","Voer het wachtwoord in om het " +
					"bestand te decoderen");
            T.addTranslation("fr","STR_DESCRIPTION","Entrez le mot de passe pour " +
					"déchiffrer le fichier");
            T.addTranslation("es","STR_DESCRIPTION","Ingrese la contraseña para descifrar" +
					" el archivo");
            T.addTranslation("de","STR_DESCRIPTION","Geben Sie das Passwort ein, um die " +
					"Datei zu entschlüsseln");
            T.addTranslation("ru","STR_DESCRIPTION","Введите пароль для расшифровки файла");
            T.addTranslation("cs","STR_DESCRIPTION","Zadejte heslo k dešifrování souboru");
            T.addTranslation("he","STR_DESCRIPTION","הזן את הסיסמה לפענוח הקובץ");
            T.addTranslation("pl","STR_DESCRIPTION","Wprowadź hasło, aby odszyfrować plik");
            T.addTranslation("pt","STR_DESCRIPTION","Digite a senha para descriptografar o arquivo");
            T.addTranslation("sl","STR_DESCRIPTION","Vnesite geslo za dešifriranje datoteke");
            T.addTranslation("tr","STR_DESCRIPTION","Dosyanın şifresini çözmek için şifreyi girin");
            T.addTranslation("zh-CN","STR_DESCRIPTION","输入密码以解密文件");
            T.addTranslation("zh-HK","STR_DESCRIPTION","輸入密碼以解密文件");
            T.addTranslation("zh-TW","STR_DESCRIPTION","輸入密碼以解密文件");
            // Program requests this key with the version tag and then an installer-tools name
            // after it. The markers are numbered rather than positional: the "tr" and Chinese
            // texts place %s2 before %s1. An edited text must keep both markers. For tag "2.2.0",
            // the version is what takes the %s1 place.
            T.addTranslation("en","STR_IIT_NOT_INSTALLED","To edit this file, please add NorviDor version %s1 support to %s2.");
            T.addTranslation("it","STR_IIT_NOT_INSTALLED","Per modificare questo file è necessario installare il supporto alla versione NorviDor %s1 in %s2.");
            T.addTranslation("nl","STR_IIT_NOT_INSTALLED","Om dit bestand te wijzigen, moet u de ondersteuning voor de %s1-versie van NorviDor in %s2 installeren.");
            T.addTranslation("nl-BE","STR_IIT_NOT_INSTALLED","Om dit bestand te wijzigen, moet u de ondersteuning voor de %s1-versie van NorviDor in %s2 installeren.");
            T.addTranslation("fr","STR_IIT_NOT_INSTALLED","Pour modifier ce fichier, vous devez installer le support sur la version %s1 du NorviDor en %s2.");
            T.addTranslation("es","STR_IIT_NOT_INSTALLED","Para modificar este archivo, debe instalar el soporte para la versión NorviDor %s1 en %s2.");
            T.addTranslation("de","STR_IIT_NOT_INSTALLED","Um diese Datei zu ändern, müssen Sie die Unterstützung für die %s1-Version von NorviDor in %s2 installieren.");
            T.addTranslation("ru","STR_IIT_NOT_INSTALLED","Чтобы изменить этот файл, необходимый для установки поддержки для версии %s1 NorviDor в %s2. ");
            T.addTranslation("cs","STR_IIT_NOT_INSTALLED","Chcete-li upravit tento soubor, musíte instalovat podporu pro verzi %s1 NorviDor v %s2.");
            T.addTranslation("he","STR_IIT_NOT_INSTALLED","כדי לשנות את הקובץ הדרוש לך כדי להתקין את התמיכה בגירסת %s1 של NorviDor ב %s2.");
            T.addTranslation("pl","STR_IIT_NOT_INSTALLED","Aby zmodyfikować ten plik, musisz zainstalować obsługę dla wersji %s1 NorviDor w %s2. ");
            T.addTranslation("pt","STR_IIT_NOT_INSTALLED","Para modificar este arquivo, você precisa instalar o suporte para a versão %s1 do NorviDor em %s2.");
            T.addTranslation("sl","STR_IIT_NOT_INSTALLED","Če želite spremeniti to datoteko, morate namestiti podporo različici %s1 NorviDor v %s2.");
            T.addTranslation("tr","STR_IIT_NOT_INSTALLED","Bu dosyayı değiştirmek için, desteği %s2'de NorviDor'nin %s1 sürümüne yüklemeniz gerekir.");
            T.addTranslation("zh-CN","STR_IIT_NOT_INSTALLED","要修改此文件，您需要将支持安装到%s2中的%s1版本的NorviDor。");
            T.addTranslation("zh-HK","STR_IIT_NOT_INSTALLED","要修改此文件，您需要將支持安裝到%s2中的%s1版本的NorviDor。");
            T.addTranslation("zh-TW","STR_IIT_NOT_INSTALLED","要修改此文件，您需要將支持安裝到%s2中的%s1版本的NorviDor。");
            // The last key registered. As with every other key, all seventeen codes get an entry,
            // so no language is left without this text.
            T.addTranslation("en","STR_PLEASE_WAIT","Please wait…");
            T.addTranslation("it","STR_PLEASE_WAIT","Attendere…");
            T.addTranslation("nl","STR_PLEASE_WAIT","Even geduld alstublieft…");
            T.addTranslation("nl-BE","STR_PLEASE_WAIT","Even geduld alstublieft…");
            T.addTranslation("fr","STR_PLEASE_WAIT","Veuillez patienter…");
            T.addTranslation("es","STR_PLEASE_WAIT","Por favor espera…");
            T.addTranslation("de","STR_PLEASE_WAIT","Bitte warten…");
            T.addTranslation("ru","STR_PLEASE_WAIT","Пожалуйста, подождите…");
            T.addTranslation("cs","STR_PLEASE_WAIT","Prosím čekejte…");
            T.addTranslation("he","STR_PLEASE_WAIT","אנא המתן…");
            T.addTranslation("pl","STR_PLEASE_WAIT","Proszę czekać…");
            T.addTranslation("pt","STR_PLEASE_WAIT","Por favor, aguarde…");
            T.addTranslation("sl","STR_PLEASE_WAIT","Prosimo počakajte…");
            T.addTranslation("tr","STR_PLEASE_WAIT","Lütfen bekleyin…");
            T.addTranslation("zh-CN","STR_PLEASE_WAIT","请稍候...");
            T.addTranslation("zh-HK","STR_PLEASE_WAIT","請稍候...");
            T.addTranslation("zh-TW","STR_PLEASE_WAIT","請稍候...");
        }
    }
}
