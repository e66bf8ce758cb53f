/*
 * Registers this tool's user-visible texts in the shared T translation table: four keys, each with
 * a text for the same seventeen language tags. Program calls LoadTranslations once at startup,
 * after USharpShared's loader and before ZalneTro's, and before setLanguage. The sync form and
 * Program then read these keys through T.getText. Each call pairs a tag, a key and a text, so
 * adding a language means adding one line under every key. Renaming a key means changing every
 * getText caller as well.
 */
using USharpShared;

namespace SyncWorker
{
    public class ResourceStringLoader
    {

            static string sourceMD5 = "c122b1bbd2bd35fb10f2e30eb916be6d";

            /// <summary>
            /// The key names must match the getText calls exactly. STR_ERROR is read in Program,
            /// STR_CLOUD_SYNC_FAILED in both classes, and STR_CLOUD_SYNC_IN_PROGRESS and
            /// STR_CLOUD_SYNC_DONE in NorviDorConfigSync.
            /// </summary>
            public static void LoadTranslations()
            {
                // Caption of the error message box that Program shows when the sync or its setup
                // fails.
                T.addTranslation("en", "STR_ERROR", "Error");
                T.addTranslation("it", "STR_ERROR", "Errore");
                T.addTranslation("nl", "STR_ERROR", "Fout");
                // nl-BE gets its own entry under every key, with the same text as nl.
                T.addTranslation("nl-BE", "STR_ERROR", "Fout");
                T.addTranslation("fr", "STR_ERROR", "Erreur");
                T.addTranslation("es", "STR_ERROR", "Error");
                T.addTranslation("de", "STR_ERROR", "Fehler");
                // Russian, Hebrew and Chinese texts are stored directly as Unicode literals, so
                // the source file's encoding must preserve them.
                T.addTranslation("ru", "STR_ERROR", "Ошибка");
                T.addTranslation("cs", "STR_ERROR", "Chyba");
                T.addTranslation("he", "STR_ERROR", "טעות");
                T.addTranslation("pl", "STR_ERROR", "Błąd");
                T.addTranslation("pt", "STR_ERROR", "Erro");
                T.addTranslation("sl", "STR_ERROR", "Napaka");
                T.addTranslation("tr", "STR_ERROR", "Hata");
                // Three Chinese tags each get an entry; zh-HK and zh-TW share the same text under
                // every key.
                T.addTranslation("zh-CN", "STR_ERROR", "错误");
                T.addTranslation("zh-HK", "STR_ERROR", "錯誤");
                T.addTranslation("zh-TW", "STR_ERROR", "錯誤");


                // Shown as the wait window's text when Show starts the worker, and set again at
                // the 10% step.
                T.addTranslation("en", "STR_CLOUD_SYNC_IN_PROGRESS", "Belbedex Cloud sync in progress...");
                T.addTranslation("it", "STR_CLOUD_SYNC_IN_PROGRESS", "Sincronizzazione con Belbedex Cloud in corso...");
                T.addTranslation("nl", "STR_CLOUD_SYNC_IN_PROGRESS", "Synchronisatie met Belbedex Cloud bezig ...");
                T.addTranslation("nl-BE", "STR_CLOUD_SYNC_IN_PROGRESS", "Synchronisatie met Belbedex Cloud bezig ...");
                T.addTranslation("fr", "STR_CLOUD_SYNC_IN_PROGRESS", "Synchronisation avec Belbedex Cloud en cours ...");
                T.addTranslation("es", "STR_CLOUD_SYNC_IN_PROGRESS", "Sincronización con Belbedex Cloud en curso ...");
                T.addTranslation("de", "STR_CLOUD_SYNC_IN_PROGRESS", "Synchronisation Mit Laufender Belbedex Cloud ...");
                T.addTranslation("ru", "STR_CLOUD_SYNC_IN_PROGRESS", "Выполняется синхронизация с облаком Belbedex ...");
                T.addTranslation("cs", "STR_CLOUD_SYNC_IN_PROGRESS", "Probíhá synchronizace s cloudem Belbedex ...");
                T.addTranslation("he", "STR_CLOUD_SYNC_IN_PROGRESS", "סנכרון עם Belbedex Cloud בעיצומו ...");
                T.addTranslation("pl", "STR_CLOUD_SYNC_IN_PROGRESS", "Synchronizacja z Belbedex Cloud w toku ...");
                T.addTranslation("pt", "STR_CLOUD_SYNC_IN_PROGRESS", "Sincronização com Belbedex Cloud in progress ...");
                T.addTranslation("sl", "STR_CLOUD_SYNC_IN_PROGRESS", "Sinhronizacija z oblakom Belbedex v teku ...");
                T.addTranslation("tr", "STR_CLOUD_SYNC_IN_PROGRESS", "Belbedex bulutu ile senkronizasyon devam ediyor ...");
                T.addTranslation("zh-CN", "STR_CLOUD_SYNC_IN_PROGRESS", "正在与Urmet Cloud同步...");
                T.addTranslation("zh-HK", "STR_CLOUD_SYNC_IN_PROGRESS", "正在與Urmet Cloud同步...");
                T.addTranslation("zh-TW", "STR_CLOUD_SYNC_IN_PROGRESS", "正在與Urmet Cloud同步...");

                // Shown in two places: in the wait window when the worker catches an exception,
                // and in Program's error box when the sync returns false or setup throws.
                T.addTranslation("en", "STR_CLOUD_SYNC_FAILED", "Synchronization on Belbedex Cloud failed!");
                T.addTranslation("it", "STR_CLOUD_SYNC_FAILED", "Sincronizzazione su Belbedex Cloud non riuscita!");
                T.addTranslation("nl", "STR_CLOUD_SYNC_FAILED", "Synchronisatie met Belbedex Cloud mislukt!");
                T.addTranslation("nl-BE", "STR_CLOUD_SYNC_FAILED", "Synchronisatie met Belbedex Cloud mislukt!");
                T.addTranslation("fr", "STR_CLOUD_SYNC_FAILED", "Échec de la synchronisation sur Belbedex Cloud !");
                T.addTranslation("es", "STR_CLOUD_SYNC_FAILED", "La sincronización con Belbedex Cloud ha fallado.");
                T.addTranslation("de", "STR_CLOUD_SYNC_FAILED", "Synchronisierung mit Belbedex Cloud fehlgeschlagen!");
                T.addTranslation("ru", "STR_CLOUD_SYNC_FAILED", "Синхронизация с Belbedex Cloud не удалась!");
                T.addTranslation("cs", "STR_CLOUD_SYNC_FAILED", "Synchronizace s Belbedex Cloud se nezdařila!");
                T.addTranslation("he", "STR_CLOUD_SYNC_FAILED", "הסנכרון עם Belbedex Cloud נכשל!");
                T.addTranslation("pl", "STR_CLOUD_SYNC_FAILED", "Synchronizacja z Belbedex Cloud nie powiodła się!");
                T.addTranslation("pt", "STR_CLOUD_SYNC_FAILED", "A sincronização com a Belbedex Cloud falhou!");
                T.addTranslation("sl", "STR_CLOUD_SYNC_FAILED", "Sinhronizacija z Belbedex Cloud ni uspela!");
                T.addTranslation("tr", "STR_CLOUD_SYNC_FAILED", "Belbedex Cloud ile senkronizasyon başarısız oldu!");
                T.addTranslation("zh-CN", "STR_CLOUD_SYNC_FAILED", "Belbedex Cloud 同步失败！");
                T.addTranslation("zh-HK", "STR_CLOUD_SYNC_FAILED", "Belbedex Cloud 同步失敗！");
                T.addTranslation("zh-TW", "STR_CLOUD_SYNC_FAILED", "Belbedex Cloud 同步失敗！");

                // Set in the wait window once the updated data has been uploaded, just before the
                // bar reaches 100% and the three-second pause begins.
                T.addTranslation("en", "STR_CLOUD_SYNC_DONE", "Synchronization with Belbedex Cloud completed.");
                T.addTranslation("it", "STR_CLOUD_SYNC_DONE", "Sincronizzazione con Belbedex Cloud completata");
                T.addTranslation("nl", "STR_CLOUD_SYNC_DONE", "Synchronisatie met Belbedex Cloud voltooid.");
                T.addTranslation("nl-BE", "STR_CLOUD_SYNC_DONE", "Synchronisatie met Belbedex Cloud voltooid.");
                T.addTranslation("fr", "STR_CLOUD_SYNC_DONE", "Synchronisation avec Belbedex Cloud terminée.");
                T.addTranslation("es", "STR_CLOUD_SYNC_DONE", "Sincronización con Belbedex Cloud completada.");
                T.addTranslation("de", "STR_CLOUD_SYNC_DONE", "Synchronisierung mit Belbedex Cloud abgeschlossen.");
                T.addTranslation("ru", "STR_CLOUD_SYNC_DONE", "Синхронизация с облаком Belbedex завершена.");
                T.addTranslation("cs", "STR_CLOUD_SYNC_DONE", "Synchronizace s Belbedex Cloud dokončena.");
                T.addTranslation("he", "STR_CLOUD_SYNC_DONE", "סנכרון עם Belbedex Cloud הושלם.");
                T.addTranslation("pl", "STR_CLOUD_SYNC_DONE", "Synchronizacja z Belbedex Cloud zakończona.");
                T.addTranslation("pt", "STR_CLOUD_SYNC_DONE", "Sincronização com a Belbedex Cloud concluída.");
                T.addTranslation("sl", "STR_CLOUD_SYNC_DONE", "Sinhronizacija z Belbedex Cloud zaključena.");
                T.addTranslation("tr", "STR_CLOUD_SYNC_DONE", "Belbedex Cloud ile senkronizasyon tamamlandı.");
                T.addTranslation("zh-CN", "STR_CLOUD_SYNC_DONE", "与Urmet Cloud同步完成。");
                T.addTranslation("zh-HK", "STR_CLOUD_SYNC_DONE", "與Urmet雲端同步已完成。");
                T.addTranslation("zh-TW", "STR_CLOUD_SYNC_DONE", "與Urmet雲端同步已完成。");
        }
    }
}
