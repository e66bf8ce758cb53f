/*
 * Fills the translation table behind USharpShared.T, reached through the alias SelleNixShared,
 * with fixed user-facing messages keyed by string constants. LoadTranslations is a straight run of
 * 221 addTranslation calls, 13 keys times 17 language codes, with no loop, branch, input or return
 * value, so every call runs on each invocation. The messages cover importing keys and
 * configuration from remote devices, failures and success of that work, errors sending a command,
 * and network ports that are unavailable. Three keys carry %s1 or %s2 tokens in their text:
 * STR_TRYING, STR_TRYING_CONFIG and STR_UPTK_PORTS_IN_USE. The other ten are complete sentences.
 */
using SelleNixShared = USharpShared;

namespace FensaRa.Uptk
{
	/// <summary>
	/// Every member is static, so the class is used through ResourceStringLoader.LoadTranslations()
	/// and keeps no per-instance state. All registered text lives in the table behind
	/// SelleNixShared.T, not in this class.
	/// </summary>
	public class ResourceStringLoader
	{
		/// <summary>
		/// Must run before any of these keys is looked up through SelleNixShared.T. Otherwise the
		/// lookup happens before the text is registered. Each call passes the language code first,
		/// the key second and the text third. Swapping the first two would register text under a
		/// key that nothing asks for. The rows are grouped by key, and each group lists the
		/// languages in the same order: en, it, nl, nl-BE, fr, es, de, ru, cs, he, pl, pt, sl, tr,
		/// zh-CN, zh-HK, zh-TW. Keeping that order makes a missing or duplicated language easy to
		/// spot when a group is edited. Calling the method a second time registers the same key and
		/// language pairs again. What that does depends on addTranslation.
		/// </summary>
		public static void LoadTranslations()
		{
			// Groups run in ordinal order of their key strings, from STR_ABORT_IMPORT_CONFIG first
			// to STR_UPTK_PORTS_IN_USE last. STR_TRYING comes before STR_TRYING_CONFIG because the
			// shorter prefix sorts first, and a new key placed by that ordering keeps the table
			// easy to scan. Each group starts with its en row, so an en row marks where a group
			// begins.
			SelleNixShared.T.addTranslation("en", "STR_ABORT_IMPORT_CONFIG", "Aborting import configuration.");
			SelleNixShared.T.addTranslation("it", "STR_ABORT_IMPORT_CONFIG", "Interruzione dell'importazione della configurazione.");
			SelleNixShared.T.addTranslation("nl", "STR_ABORT_IMPORT_CONFIG", "Importconfiguratie afbreken.");
			// nl-BE gets its own row even though its text matches nl word for word, here and in
			// every other group. Because the regional code is registered directly, a lookup under
			// exactly nl-BE finds text in this table whether or not the lookup falls back from
			// region to base language.
			SelleNixShared.T.addTranslation("nl-BE", "STR_ABORT_IMPORT_CONFIG", "Importconfiguratie afbreken.");
			SelleNixShared.T.addTranslation("fr", "STR_ABORT_IMPORT_CONFIG", "Abandon de l'importation de la configuration");
			SelleNixShared.T.addTranslation("es", "STR_ABORT_IMPORT_CONFIG", "Anulando la configuración de importación.");
			SelleNixShared.T.addTranslation("de", "STR_ABORT_IMPORT_CONFIG", "Importkonfiguration wird abgebrochen.");
			SelleNixShared.T.addTranslation("ru", "STR_ABORT_IMPORT_CONFIG", "Отмена импорта конфигурации.");
			SelleNixShared.T.addTranslation("cs", "STR_ABORT_IMPORT_CONFIG", "Ukončení konfigurace importu.");
			// The Hebrew literal is stored in logical order like any C# string, with its final
			// period at the logical end. Editors that render right-to-left text may show that
			// period on the left, so moving it by sight can put it at the wrong end of the stored
			// string.
			SelleNixShared.T.addTranslation("he", "STR_ABORT_IMPORT_CONFIG", "ביטול תצורת הייבוא.");
			SelleNixShared.T.addTranslation("pl", "STR_ABORT_IMPORT_CONFIG", "Przerwanie konfiguracji importu.");
			SelleNixShared.T.addTranslation("pt", "STR_ABORT_IMPORT_CONFIG", "Abortando a configuração de importação.");
			SelleNixShared.T.addTranslation("sl", "STR_ABORT_IMPORT_CONFIG", "Prekinitev konfiguracije uvoza.");
			SelleNixShared.T.addTranslation("tr", "STR_ABORT_IMPORT_CONFIG", "İçe aktarma yapılandırmasını iptal etme.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_ABORT_IMPORT_CONFIG", "中止导入配置。");
			// zh-HK and zh-TW share one identical text in every group, while zh-CN carries its own
			// form. Editing one of the first two without the other would make them differ for the
			// first time in this table.
			SelleNixShared.T.addTranslation("zh-HK", "STR_ABORT_IMPORT_CONFIG", "中止導入配置。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_ABORT_IMPORT_CONFIG", "中止導入配置。");
			// Key strings are literals repeated on every row. Renaming STR_ERR_SENDING_COMMAND, or
			// any other key, therefore means changing all 17 rows of its group as well as every
			// lookup of the old name. A row left behind would register text under a key that no
			// longer matches its group.
			SelleNixShared.T.addTranslation("en", "STR_ERR_SENDING_COMMAND", "Error trying to send command.");
			SelleNixShared.T.addTranslation("it", "STR_ERR_SENDING_COMMAND", "Errore nell'invio del comando.");
			SelleNixShared.T.addTranslation("nl", "STR_ERR_SENDING_COMMAND", "Fout bij proberen opdracht te verzenden.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_ERR_SENDING_COMMAND", "Fout bij proberen opdracht te verzenden.");
			SelleNixShared.T.addTranslation("fr", "STR_ERR_SENDING_COMMAND", "Erreur lors de la tentative d'envoi de la commande.");
			SelleNixShared.T.addTranslation("es", "STR_ERR_SENDING_COMMAND", "Error al intentar enviar el comando.");
			SelleNixShared.T.addTranslation("de", "STR_ERR_SENDING_COMMAND", "Fehler beim Senden des Befehls.");
			SelleNixShared.T.addTranslation("ru", "STR_ERR_SENDING_COMMAND", "Ошибка при попытке отправить команду.");
			SelleNixShared.T.addTranslation("cs", "STR_ERR_SENDING_COMMAND", "Chyba při pokusu o odeslání příkazu.");
			SelleNixShared.T.addTranslation("he", "STR_ERR_SENDING_COMMAND", "שגיאה בעת ניסיון לשלוח פקודה.");
			SelleNixShared.T.addTranslation("pl", "STR_ERR_SENDING_COMMAND", "Błąd podczas próby wysłania polecenia.");
			SelleNixShared.T.addTranslation("pt", "STR_ERR_SENDING_COMMAND", "Erro ao tentar enviar o comando.");
			SelleNixShared.T.addTranslation("sl", "STR_ERR_SENDING_COMMAND", "Napaka pri pošiljanju ukaza.");
			SelleNixShared.T.addTranslation("tr", "STR_ERR_SENDING_COMMAND", "Komut gönderilirken hata oluştu.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_ERR_SENDING_COMMAND", "尝试发送命令时出错。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_ERR_SENDING_COMMAND", "嘗試發送命令時出錯。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_ERR_SENDING_COMMAND", "嘗試發送命令時出錯。");
			// STR_FAIL1 through STR_FAIL4 form a numbered family. For each language, all four
			// texts open with the same failure word and end with a different cause: Failed. in en,
			// Fallimento. in it, Mislukt. in nl and nl-BE, Ha fallado. in es, 失败。 in zh-CN, and so
			// on. Editing that opening word in one group without the other three breaks a pattern
			// that currently holds for every language.
			SelleNixShared.T.addTranslation("en", "STR_FAIL1", "Failed. No answer from remote device.");
			SelleNixShared.T.addTranslation("it", "STR_FAIL1", "Fallimento. Nessuna risposta dal dispositivo remoto.");
			SelleNixShared.T.addTranslation("nl", "STR_FAIL1", "Mislukt. Geen antwoord van extern apparaat.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_FAIL1", "Mislukt. Geen antwoord van extern apparaat.");
			SelleNixShared.T.addTranslation("fr", "STR_FAIL1", "Échoué. Pas de réponse du périphérique distant.");
			SelleNixShared.T.addTranslation("es", "STR_FAIL1", "Ha fallado. No hay respuesta desde el dispositivo remoto.");
			SelleNixShared.T.addTranslation("de", "STR_FAIL1", "Gescheitert. Keine Antwort vom Remote-Gerät.");
			SelleNixShared.T.addTranslation("ru", "STR_FAIL1", "Не удалось. Нет ответа от удаленного устройства.");
			SelleNixShared.T.addTranslation("cs", "STR_FAIL1", "Selhalo. Žádná odpověď ze vzdáleného zařízení.");
			SelleNixShared.T.addTranslation("he", "STR_FAIL1", "נכשל. אין תשובה ממכשיר מרוחק.");
			SelleNixShared.T.addTranslation("pl", "STR_FAIL1", "Nie powiodło się. Brak odpowiedzi ze zdalnego urządzenia.");
			SelleNixShared.T.addTranslation("pt", "STR_FAIL1", "Falhou. Nenhuma resposta do dispositivo remoto.");
			SelleNixShared.T.addTranslation("sl", "STR_FAIL1", "Neuspešno. Na oddaljeni napravi ni odgovora.");
			SelleNixShared.T.addTranslation("tr", "STR_FAIL1", "Başarısız oldu. Uzak cihazdan cevap yok.");
			// Each zh-CN STR_FAIL row puts an ASCII space after the full-width stop 。 that follows
			// 失败, and the zh-HK and zh-TW rows do the same after 失敗. The space is part of the
			// literal and is registered with the text.
			SelleNixShared.T.addTranslation("zh-CN", "STR_FAIL1", "失败。 远程设备没有回答。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_FAIL1", "失敗。 遠程設備沒有回答。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_FAIL1", "失敗。 遠程設備沒有回答。");
			// STR_FAIL2 and STR_ERR_SENDING_COMMAND are separate keys with separate texts, even
			// though both describe a failed send. Each addTranslation call stores under its own
			// key, so changing one group's wording leaves the other untouched.
			SelleNixShared.T.addTranslation("en", "STR_FAIL2", "Failed. Impossible to send event to remote device.");
			SelleNixShared.T.addTranslation("it", "STR_FAIL2", "Fallimento. Impossibile inviare evento al dispositivo remoto.");
			SelleNixShared.T.addTranslation("nl", "STR_FAIL2", "Mislukt. Onmogelijk om een gebeurtenis naar een extern apparaat te verzenden.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_FAIL2", "Mislukt. Onmogelijk om een gebeurtenis naar een extern apparaat te verzenden.");
			SelleNixShared.T.addTranslation("fr", "STR_FAIL2", "Échoué. Impossible d'envoyer l'événement à un périphérique distant.");
			SelleNixShared.T.addTranslation("es", "STR_FAIL2", "Ha fallado. Imposible enviar evento a dispositivo remoto.");
			SelleNixShared.T.addTranslation("de", "STR_FAIL2", "Gescheitert. Ereignis kann nicht an Remote-Gerät gesendet werden.");
			SelleNixShared.T.addTranslation("ru", "STR_FAIL2", "Не удалось. Невозможно отправить событие на удаленное устройство.");
			SelleNixShared.T.addTranslation("cs", "STR_FAIL2", "Selhalo. Nelze odeslat událost na vzdálené zařízení.");
			SelleNixShared.T.addTranslation("he", "STR_FAIL2", "נכשל. אי אפשר לשלוח אירוע למכשיר מרוחק.");
			SelleNixShared.T.addTranslation("pl", "STR_FAIL2", "Nie powiodło się. Nie można wysłać zdarzenia do zdalnego urządzenia.");
			SelleNixShared.T.addTranslation("pt", "STR_FAIL2", "Falhou. Impossível enviar o evento para o dispositivo remoto.");
			SelleNixShared.T.addTranslation("sl", "STR_FAIL2", "Neuspešno. Dogodka ni mogoče poslati v oddaljeno napravo.");
			SelleNixShared.T.addTranslation("tr", "STR_FAIL2", "Başarısız oldu. Olayı uzak cihaza göndermek imkansız.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_FAIL2", "失败。 无法将事件发送到远程设备。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_FAIL2", "失敗。 無法將事件發送到遠程設備。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_FAIL2", "失敗。 無法將事件發送到遠程設備。");
			// The name Smart Distribution Service stays in English, in full or in part, in the en,
			// it, nl, nl-BE, fr, de, ru, cs and pl rows. It is translated in the other eight: es,
			// he, pt, sl, tr and the three zh rows. A change to that name has to be applied row by
			// row, since nothing here derives it.
			SelleNixShared.T.addTranslation("en", "STR_FAIL3", "Failed. No Smart Distribution Service available.");
			SelleNixShared.T.addTranslation("it", "STR_FAIL3", "Fallimento. Servizio di Smart Distribution Service non disponibile.");
			SelleNixShared.T.addTranslation("nl", "STR_FAIL3", "Mislukt. Geen Smart Distribution Service beschikbaar.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_FAIL3", "Mislukt. Geen Smart Distribution Service beschikbaar.");
			SelleNixShared.T.addTranslation("fr", "STR_FAIL3", "Échoué. Aucun service Smart Distribution disponible.");
			SelleNixShared.T.addTranslation("es", "STR_FAIL3", "Ha fallado. No hay servicio de distribución inteligente disponible.");
			SelleNixShared.T.addTranslation("de", "STR_FAIL3", "Gescheitert. Kein Smart Distribution Service verfügbar.");
			SelleNixShared.T.addTranslation("ru", "STR_FAIL3", "Не удалось. Служба Smart Distribution не доступна.");
			SelleNixShared.T.addTranslation("cs", "STR_FAIL3", "Selhalo. Služba Smart Distribution Service není k dispozici.");
			SelleNixShared.T.addTranslation("he", "STR_FAIL3", "נכשל. אין שירות הפצה חכם זמין.");
			SelleNixShared.T.addTranslation("pl", "STR_FAIL3", "Nie powiodło się. Brak dostępnej usługi Smart Distribution.");
			SelleNixShared.T.addTranslation("pt", "STR_FAIL3", "Falhou. Não há serviço de distribuição inteligente disponível.");
			SelleNixShared.T.addTranslation("sl", "STR_FAIL3", "Neuspešno. Nobena pametna distribucijska storitev ni na voljo.");
			SelleNixShared.T.addTranslation("tr", "STR_FAIL3", "Başarısız oldu. Akıllı Dağıtım Hizmeti mevcut değil.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_FAIL3", "失败。 没有智能配送服务。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_FAIL3", "失敗。 沒有智能配送服務。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_FAIL3", "失敗。 沒有智能配送服務。");
			// This is the last of the STR_FAIL family. A STR_FAIL5 would sort between this group
			// and STR_IMPORTING_KEYS and would need its own 17 rows to match the other four
			// members.
			SelleNixShared.T.addTranslation("en", "STR_FAIL4", "Failed. Error saving configuration file.");
			SelleNixShared.T.addTranslation("it", "STR_FAIL4", "Fallimento. Errore nel salvataggio del file di configurazione.");
			SelleNixShared.T.addTranslation("nl", "STR_FAIL4", "Mislukt. Fout bij opslaan van configuratiebestand.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_FAIL4", "Mislukt. Fout bij opslaan van configuratiebestand.");
			SelleNixShared.T.addTranslation("fr", "STR_FAIL4", "Échoué. Erreur lors de l'enregistrement du fichier de configuration.");
			SelleNixShared.T.addTranslation("es", "STR_FAIL4", "Ha fallado. Error al guardar el archivo de configuración.");
			SelleNixShared.T.addTranslation("de", "STR_FAIL4", "Gescheitert. Fehler beim Speichern der Konfigurationsdatei.");
			SelleNixShared.T.addTranslation("ru", "STR_FAIL4", "Не удалось. Ошибка сохранения файла конфигурации.");
			SelleNixShared.T.addTranslation("cs", "STR_FAIL4", "Selhalo. Chyba při ukládání konfiguračního souboru.");
			SelleNixShared.T.addTranslation("he", "STR_FAIL4", "נכשל. שגיאה בשמירת קובץ התצורה.");
			SelleNixShared.T.addTranslation("pl", "STR_FAIL4", "Nie powiodło się. Błąd podczas zapisywania pliku konfiguracyjnego.");
			SelleNixShared.T.addTranslation("pt", "STR_FAIL4", "Falhou. Erro ao salvar o arquivo de configuração.");
			SelleNixShared.T.addTranslation("sl", "STR_FAIL4", "Neuspešno. Napaka pri shranjevanju konfiguracijske datoteke.");
			SelleNixShared.T.addTranslation("tr", "STR_FAIL4", "Başarısız oldu. Yapılandırma dosyası kaydedilirken hata oluştu.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_FAIL4", "失败。 保存配置文件时出错。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_FAIL4", "失敗。 保存配置文件時出錯。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_FAIL4", "失敗。 保存配置文件時出錯。");
			// The trailing dots are ordinary characters inside each literal. The en and it rows
			// attach three periods directly, the 12 rows from nl through tr put a space before
			// them, and the zh rows use six periods. Making them uniform means editing each row.
			SelleNixShared.T.addTranslation("en", "STR_IMPORTING_KEYS", "Importing keys...");
			SelleNixShared.T.addTranslation("it", "STR_IMPORTING_KEYS", "Importazione chiavi...");
			SelleNixShared.T.addTranslation("nl", "STR_IMPORTING_KEYS", "Sleutels importeren ...");
			SelleNixShared.T.addTranslation("nl-BE", "STR_IMPORTING_KEYS", "Sleutels importeren ...");
			SelleNixShared.T.addTranslation("fr", "STR_IMPORTING_KEYS", "Importation de clés ...");
			SelleNixShared.T.addTranslation("es", "STR_IMPORTING_KEYS", "Importando claves ...");
			SelleNixShared.T.addTranslation("de", "STR_IMPORTING_KEYS", "Schlüssel werden importiert ...");
			SelleNixShared.T.addTranslation("ru", "STR_IMPORTING_KEYS", "Импорт ключей ...");
			SelleNixShared.T.addTranslation("cs", "STR_IMPORTING_KEYS", "Import klíčů ...");
			SelleNixShared.T.addTranslation("he", "STR_IMPORTING_KEYS", "מייבא מפתחות ...");
			SelleNixShared.T.addTranslation("pl", "STR_IMPORTING_KEYS", "Importowanie kluczy ...");
			SelleNixShared.T.addTranslation("pt", "STR_IMPORTING_KEYS", "Importando chaves ...");
			SelleNixShared.T.addTranslation("sl", "STR_IMPORTING_KEYS", "Uvoz ključev ...");
			SelleNixShared.T.addTranslation("tr", "STR_IMPORTING_KEYS", "Anahtarlar içe aktarılıyor ...");
			SelleNixShared.T.addTranslation("zh-CN", "STR_IMPORTING_KEYS", "导入密钥......");
			SelleNixShared.T.addTranslation("zh-HK", "STR_IMPORTING_KEYS", "導入密鑰......");
			SelleNixShared.T.addTranslation("zh-TW", "STR_IMPORTING_KEYS", "導入密鑰......");
			// The key/configuration pair is written with a bare slash in the en and it rows and in
			// the three zh rows. The 12 rows from nl through tr put a space on each side of the
			// slash. Each string is passed as written.
			SelleNixShared.T.addTranslation("en", "STR_NO_DEVICES_TO_ASK", "No devices to ask key/configuration.");
			SelleNixShared.T.addTranslation("it", "STR_NO_DEVICES_TO_ASK", "Nessun dispositivo a cui chiedere chiavi/configurazione.");
			SelleNixShared.T.addTranslation("nl", "STR_NO_DEVICES_TO_ASK", "Geen apparaten om sleutel / configuratie te vragen.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_NO_DEVICES_TO_ASK", "Geen apparaten om sleutel / configuratie te vragen.");
			SelleNixShared.T.addTranslation("fr", "STR_NO_DEVICES_TO_ASK", "Aucun appareil à demander clé / configuration.");
			SelleNixShared.T.addTranslation("es", "STR_NO_DEVICES_TO_ASK", "No hay dispositivos para preguntar clave / configuración.");
			SelleNixShared.T.addTranslation("de", "STR_NO_DEVICES_TO_ASK", "Keine Geräte zur Abfrage von Schlüssel / Konfiguration.");
			SelleNixShared.T.addTranslation("ru", "STR_NO_DEVICES_TO_ASK", "Нет устройств для запроса ключа / конфигурации.");
			SelleNixShared.T.addTranslation("cs", "STR_NO_DEVICES_TO_ASK", "Žádná zařízení pro dotaz na klíč / konfiguraci.");
			SelleNixShared.T.addTranslation("he", "STR_NO_DEVICES_TO_ASK", "אין התקנים לשאול מפתח / תצורה.");
			SelleNixShared.T.addTranslation("pl", "STR_NO_DEVICES_TO_ASK", "Brak urządzeń do zadawania klucza / konfiguracji.");
			SelleNixShared.T.addTranslation("pt", "STR_NO_DEVICES_TO_ASK", "Nenhum dispositivo para perguntar chave / configuração.");
			SelleNixShared.T.addTranslation("sl", "STR_NO_DEVICES_TO_ASK", "Ni naprav za iskanje ključa / konfiguracije.");
			SelleNixShared.T.addTranslation("tr", "STR_NO_DEVICES_TO_ASK", "Anahtar / yapılandırma isteyecek cihaz yok.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_NO_DEVICES_TO_ASK", "没有要求密钥/配置的设备。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_NO_DEVICES_TO_ASK", "沒有要求密鑰/配置的設備。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_NO_DEVICES_TO_ASK", "沒有要求密鑰/配置的設備。");
			// No token appears in any of these 17 rows, so the registered text names the local key
			// timestamp without holding its value. Each row is two sentences: split by a period in
			// the Latin, Cyrillic and Hebrew rows, and by 。 plus a space in the zh rows.
			SelleNixShared.T.addTranslation("en", "STR_NO_NEED_TO_IMPORT", "No need to import. Local key timestamp is latest one.");
			SelleNixShared.T.addTranslation("it", "STR_NO_NEED_TO_IMPORT", "Non c'è necessità di importare nulla. Il timestamp delle chiavi è il più aggiornato.");
			SelleNixShared.T.addTranslation("nl", "STR_NO_NEED_TO_IMPORT", "Niet nodig om te importeren. Lokale tijdstempel van de sleutel is de nieuwste.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_NO_NEED_TO_IMPORT", "Niet nodig om te importeren. Lokale tijdstempel van de sleutel is de nieuwste.");
			SelleNixShared.T.addTranslation("fr", "STR_NO_NEED_TO_IMPORT", "Pas besoin d'importer. L'horodatage de la clé locale est le dernier.");
			SelleNixShared.T.addTranslation("es", "STR_NO_NEED_TO_IMPORT", "No hay necesidad de importar. La clave de la hora local es la más reciente.");
			SelleNixShared.T.addTranslation("de", "STR_NO_NEED_TO_IMPORT", "Kein Import nötig. Der lokale Schlüsselzeitstempel ist der neueste.");
			SelleNixShared.T.addTranslation("ru", "STR_NO_NEED_TO_IMPORT", "Нет необходимости импортировать. Местная ключевая временная метка является последней.");
			SelleNixShared.T.addTranslation("cs", "STR_NO_NEED_TO_IMPORT", "Není třeba dovážet. Časová značka místního klíče je poslední.");
			SelleNixShared.T.addTranslation("he", "STR_NO_NEED_TO_IMPORT", "אין צורך לייבא. חותמת מפתח מקומית היא האחרונה.");
			SelleNixShared.T.addTranslation("pl", "STR_NO_NEED_TO_IMPORT", "Nie ma potrzeby importowania. Znacznik czasu lokalnego klucza jest najnowszy.");
			SelleNixShared.T.addTranslation("pt", "STR_NO_NEED_TO_IMPORT", "Não há necessidade de importar. O registro de data e hora da chave local é o mais recente.");
			SelleNixShared.T.addTranslation("sl", "STR_NO_NEED_TO_IMPORT", "Ni potrebe po uvozu. Lokalni ključni časovni žig je najnovejši.");
			SelleNixShared.T.addTranslation("tr", "STR_NO_NEED_TO_IMPORT", "İçe aktarmaya gerek yok. Yerel anahtar zaman damgası en sonuncusu.");
			SelleNixShared.T.addTranslation("zh-CN", "STR_NO_NEED_TO_IMPORT", "无需导入。 本地密钥时间戳是最新的。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_NO_NEED_TO_IMPORT", "無需導入。 本地密鑰時間戳是最新的。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_NO_NEED_TO_IMPORT", "無需導入。 本地密鑰時間戳是最新的。");
			// Only in this group do zh-CN, zh-HK and zh-TW share one text, because 成功 is written
			// the same in both scripts; everywhere else zh-CN differs from the other two. No row
			// in this group ends with punctuation.
			SelleNixShared.T.addTranslation("en", "STR_SUCCESS", "Success");
			SelleNixShared.T.addTranslation("it", "STR_SUCCESS", "Operazione completata");
			SelleNixShared.T.addTranslation("nl", "STR_SUCCESS", "Succes");
			SelleNixShared.T.addTranslation("nl-BE", "STR_SUCCESS", "Succes");
			SelleNixShared.T.addTranslation("fr", "STR_SUCCESS", "Succès");
			SelleNixShared.T.addTranslation("es", "STR_SUCCESS", "Éxito");
			SelleNixShared.T.addTranslation("de", "STR_SUCCESS", "Erfolg");
			SelleNixShared.T.addTranslation("ru", "STR_SUCCESS", "Успех");
			SelleNixShared.T.addTranslation("cs", "STR_SUCCESS", "Úspěch");
			SelleNixShared.T.addTranslation("he", "STR_SUCCESS", "הצלחה");
			SelleNixShared.T.addTranslation("pl", "STR_SUCCESS", "Powodzenie");
			SelleNixShared.T.addTranslation("pt", "STR_SUCCESS", "Sucesso");
			SelleNixShared.T.addTranslation("sl", "STR_SUCCESS", "Uspeh");
			SelleNixShared.T.addTranslation("tr", "STR_SUCCESS", "Başarı");
			SelleNixShared.T.addTranslation("zh-CN", "STR_SUCCESS", "成功");
			SelleNixShared.T.addTranslation("zh-HK", "STR_SUCCESS", "成功");
			SelleNixShared.T.addTranslation("zh-TW", "STR_SUCCESS", "成功");
			// Every row contains the exact substring %s1 [%s2], with the second token inside
			// square brackets. The words around it move: the tr row puts it right after
			// Anahtarları, the zh rows right after 从 or 從, and the en row near the end. An edited
			// row that drops, renames or unbrackets either token would no longer hold the same
			// tokens as its 16 siblings.
			SelleNixShared.T.addTranslation("en", "STR_TRYING", "Trying to import keys from %s1 [%s2]...");
			SelleNixShared.T.addTranslation("it", "STR_TRYING", "Tentativo di importare le chiavi ds %s1 [%s2]...");
			SelleNixShared.T.addTranslation("nl", "STR_TRYING", "Probeert sleutels te importeren van %s1 [%s2]...");
			SelleNixShared.T.addTranslation("nl-BE", "STR_TRYING", "Probeert sleutels te importeren van %s1 [%s2]...");
			SelleNixShared.T.addTranslation("fr", "STR_TRYING", "Tentative d’importation des clés à partir de %s1 [%s2]...");
			SelleNixShared.T.addTranslation("es", "STR_TRYING", "Intentando importar claves desde %s1 [%s2]...");
			SelleNixShared.T.addTranslation("de", "STR_TRYING", "Es wurde versucht, Schlüssel von %s1 [%s2] zu importieren...");
			SelleNixShared.T.addTranslation("ru", "STR_TRYING", "Попытка импортировать ключи из %s1 [%s2]...");
			SelleNixShared.T.addTranslation("cs", "STR_TRYING", "Pokus o import klíčů z %s1 [%s2]...");
			SelleNixShared.T.addTranslation("he", "STR_TRYING", "מנסה לייבא מפתחות מ-%s1 [%s2]...");
			SelleNixShared.T.addTranslation("pl", "STR_TRYING", "Próba zaimportowania kluczy z %s1 [%s2]...");
			SelleNixShared.T.addTranslation("pt", "STR_TRYING", "Tentando importar chaves de %s1 [%s2]...");
			SelleNixShared.T.addTranslation("sl", "STR_TRYING", "Poskus uvoza ključev iz %s1 [%s2]...");
			SelleNixShared.T.addTranslation("tr", "STR_TRYING", "Anahtarları %s1 [%s2] içinden almaya çalışıyorum...");
			SelleNixShared.T.addTranslation("zh-CN", "STR_TRYING", "尝试从%s1 [%s2]导入密钥...");
			SelleNixShared.T.addTranslation("zh-HK", "STR_TRYING", "嘗試從%s1 [%s2]導入密鑰...");
			SelleNixShared.T.addTranslation("zh-TW", "STR_TRYING", "嘗試從%s1 [%s2]導入密鑰...");
			// This group uses the same %s1 [%s2] pair as STR_TRYING, differing only in what is
			// imported. The cs and tr rows end with the single ellipsis character … rather than
			// three periods, so a search for three periods misses those two rows.
			SelleNixShared.T.addTranslation("en", "STR_TRYING_CONFIG", "Trying to import configuration from %s1 [%s2]...");
			SelleNixShared.T.addTranslation("it", "STR_TRYING_CONFIG", "Tentativo di importare la configurazione da %s1 [%s2]...");
			SelleNixShared.T.addTranslation("nl", "STR_TRYING_CONFIG", "Probeert de configuratie van %s1 [%s2] te importeren...");
			SelleNixShared.T.addTranslation("nl-BE", "STR_TRYING_CONFIG", "Probeert de configuratie van %s1 [%s2] te importeren...");
			SelleNixShared.T.addTranslation("fr", "STR_TRYING_CONFIG", "Tentative d’importation de la configuration à partir de %s1 [%s2]...");
			SelleNixShared.T.addTranslation("es", "STR_TRYING_CONFIG", "Intentando importar la configuración desde %s1 [%s2]...");
			SelleNixShared.T.addTranslation("de", "STR_TRYING_CONFIG", "Es wird versucht, die Konfiguration von %s1 [%s2] zu importieren...");
			SelleNixShared.T.addTranslation("ru", "STR_TRYING_CONFIG", "Попытка импортировать конфигурацию из %s1 [%s2]...");
			SelleNixShared.T.addTranslation("cs", "STR_TRYING_CONFIG", "Pokus o import konfigurace z %s1 [%s2]…");
			SelleNixShared.T.addTranslation("he", "STR_TRYING_CONFIG", "מנסה לייבא תצורה מ-%s1 [%s2]...");
			SelleNixShared.T.addTranslation("pl", "STR_TRYING_CONFIG", "Próbuję zaimportować konfigurację z %s1 [%s2]...");
			SelleNixShared.T.addTranslation("pt", "STR_TRYING_CONFIG", "Tentando importar a configuração de %s1 [%s2]...");
			SelleNixShared.T.addTranslation("sl", "STR_TRYING_CONFIG", "Poskus uvoza konfiguracije iz %s1 [%s2] ...");
			SelleNixShared.T.addTranslation("tr", "STR_TRYING_CONFIG", "%s1 [%s2] öğesinden yapılandırmayı içe aktarmaya çalışıyor…");
			SelleNixShared.T.addTranslation("zh-CN", "STR_TRYING_CONFIG", "尝试从%s1 [%s2]导入配置...");
			SelleNixShared.T.addTranslation("zh-HK", "STR_TRYING_CONFIG", "嘗試從%s1 [%s2]導入配置...");
			SelleNixShared.T.addTranslation("zh-TW", "STR_TRYING_CONFIG", "嘗試從%s1 [%s2]導入配置...");
			// Only %s1 appears here, and in every row it sits inside square brackets as [%s1].
			// Unlike the two STR_TRYING groups there is no %s2. Each text is two sentences, the
			// second asking to retry later or restart the PC. The zh rows use a full-width colon
			// and a full-width stop around ASCII brackets.
			SelleNixShared.T.addTranslation("en", "STR_UPTK_PORTS_IN_USE", "The following network ports on this PC are currently unavailable: [%s1]. Please try again in a few minutes or restart the PC.");
			SelleNixShared.T.addTranslation("it", "STR_UPTK_PORTS_IN_USE", "Le seguenti porte di rete su questo PC non sono attualmente disponibili: [%s1]. Riprovare tra pochi minuti o riavviare il PC.");
			SelleNixShared.T.addTranslation("nl", "STR_UPTK_PORTS_IN_USE", "De volgende netwerkpoorten op deze pc zijn momenteel niet beschikbaar: [%s1]. Probeer het opnieuw over een paar minuten of start de pc opnieuw.");
			SelleNixShared.T.addTranslation("nl-BE", "STR_UPTK_PORTS_IN_USE", "De volgende netwerkpoorten op deze pc zijn momenteel niet beschikbaar: [%s1]. Probeer het opnieuw over een paar minuten of start de pc opnieuw.");
			SelleNixShared.T.addTranslation("fr", "STR_UPTK_PORTS_IN_USE", "Les ports réseau suivants sur ce PC ne sont actuellement pas disponibles: [%s1]. Veuillez réessayer dans quelques minutes ou redémarrer le PC.");
			SelleNixShared.T.addTranslation("es", "STR_UPTK_PORTS_IN_USE", "Las siguientes puertas de red en esta PC no están disponibles actualmente: [%s1]. Vuelva a intentarlo en unos minutos o reinicie la PC.");
			SelleNixShared.T.addTranslation("de", "STR_UPTK_PORTS_IN_USE", "Die folgenden Netzwerkanschlüsse auf diesem PC sind derzeit nicht ausgewiesen: [%s1]. Bitte versuchen Sie es erneut in Minuten oder starten Sie den PC neu.");
			SelleNixShared.T.addTranslation("ru", "STR_UPTK_PORTS_IN_USE", "Следующие сетевые порты на этом ПК в настоящее время недоступны: [%s1]. Пожалуйста, попробуйте еще раз через несколько минут или перезапустите ПК.");
			SelleNixShared.T.addTranslation("cs", "STR_UPTK_PORTS_IN_USE", "Následující síťové porty na tomto PC jsou v současné době nepatřitelné: [%s1]. Zkuste to prosím znovu za pár minut nebo restartujte PC.");
			SelleNixShared.T.addTranslation("he", "STR_UPTK_PORTS_IN_USE", "כרגע יציאות הרשת הבאות במחשב זה אינן ניתנות לניתוח: [%s1]. אנא נסה שוב תוך דקות או הפעל מחדש את המחשב.");
			SelleNixShared.T.addTranslation("pl", "STR_UPTK_PORTS_IN_USE", "Poniższe porty sieciowe na tym komputerze są obecnie nieuchwalne: [%s1]. Spróbuj ponownie w kilka minut lub uruchom ponownie komputer.");
			SelleNixShared.T.addTranslation("pt", "STR_UPTK_PORTS_IN_USE", "As seguintes portas de rede neste PC não são indispensáveis: [%s1]. Por favor, tente novamente em alguns minutos ou reinicie o PC.");
			SelleNixShared.T.addTranslation("sl", "STR_UPTK_PORTS_IN_USE", "Naslednja omrežna vrata v tem računalniku so trenutno nerazločljiva: [%s1]. Poskusite znova v nekaj minutah ali znova zaženite računalnik.");
			SelleNixShared.T.addTranslation("tr", "STR_UPTK_PORTS_IN_USE", "Bu PC'deki aşağıdaki ağ bağlantı noktaları şu anda ulaşılamaz: [%s1]. Lütfen bir dakikada tekrar deneyin veya PC'yi yeniden başlatın.");
			// Here zh-HK and zh-TW open with 目前 and reorder the sentence, rather than matching
			// zh-CN character for character in the other script. A wording change made to zh-CN
			// cannot be carried over to them by script conversion alone.
			SelleNixShared.T.addTranslation("zh-CN", "STR_UPTK_PORTS_IN_USE", "该PC上的以下网络端口目前不可避免：[%s1]。 请在几分钟内重试或重新启动PC。");
			SelleNixShared.T.addTranslation("zh-HK", "STR_UPTK_PORTS_IN_USE", "目前不可用該PC上的以下網絡端口：[%s1]。 請在幾分鐘內重試或重新啟動PC。");
			SelleNixShared.T.addTranslation("zh-TW", "STR_UPTK_PORTS_IN_USE", "目前不可用該PC上的以下網絡端口：[%s1]。 請在幾分鐘內重試或重新啟動PC。");
		}
		
		private static string sourceMD5 = "e08650696537f76d92b0c92b94a28500";
	}
}
