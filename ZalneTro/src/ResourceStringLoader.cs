/*
 * Registers thirteen text keys, each under the same seventeen language tags, by passing a tag, a
 * key and a text to T.addTranslation, 221 calls in all made from one static method. Nothing is
 * returned and no state is kept in this class, so what the calls do, and what running them more
 * than once does, rests with T. Each block of seventeen calls covers one key and lists the tags in
 * one fixed order (en, it, nl, nl-BE, fr, es, de, ru, cs, he, pl, pt, sl, tr, zh-CN, zh-HK,
 * zh-TW), so adding a tag means adding one line to every block.
 */
using USharpShared;

namespace ZalneTro
{
    /// <summary>
    /// Has no instance members and its only method is static, so it is used through the class name
    /// without creating an object.
    /// </summary>
    public class ResourceStringLoader
    {
        static private string sourceMD5 = "6ef946be1064d17c60a9036d5af4a0ee";
        /// <summary>
        /// Takes no input and has no branches, so every run passes the same 221 triples in the same
        /// order; texts given here reach T only when this method runs, so it has to run before any
        /// code relies on these keys.
        /// </summary>
        static public void LoadTranslations() {
            // STR_ABORT: it, fr, de and pl pass the same text here as for STR_CANCEL, so in those
            // four languages the two keys show the same word, while tr keeps them apart; nl-BE
            // repeats the nl text and all three zh tags share one text.
            T.addTranslation("en", "STR_ABORT", "Abort");
            T.addTranslation("it", "STR_ABORT", "Annulla");
            T.addTranslation("nl", "STR_ABORT", "Breken");
            T.addTranslation("nl-BE", "STR_ABORT", "Breken");
            T.addTranslation("fr", "STR_ABORT", "Annuler");
            T.addTranslation("es", "STR_ABORT", "Aborta");
            T.addTranslation("de", "STR_ABORT", "Abbrechen");
            T.addTranslation("ru", "STR_ABORT", "Прервать");
            T.addTranslation("cs", "STR_ABORT", "Přerušit");
            T.addTranslation("he", "STR_ABORT", "לְהַפִּיל");
            T.addTranslation("pl", "STR_ABORT", "Anuluj");
            T.addTranslation("pt", "STR_ABORT", "Abortar");
            T.addTranslation("sl", "STR_ABORT", "Prekini");
            T.addTranslation("tr", "STR_ABORT", "İptal");
            T.addTranslation("zh-CN", "STR_ABORT", "中止");
            T.addTranslation("zh-HK", "STR_ABORT", "中止");
            T.addTranslation("zh-TW", "STR_ABORT", "中止");

            // STR_ACCEPT is the positive half of a pair with STR_DECLINE, and both blocks use the
            // full tag list; nl-BE repeats the nl text and zh-CN, zh-HK and zh-TW share one text.
            T.addTranslation("en", "STR_ACCEPT", "Accept");
            T.addTranslation("it", "STR_ACCEPT", "Accetta");
            T.addTranslation("nl", "STR_ACCEPT", "Accepteren");
            T.addTranslation("nl-BE", "STR_ACCEPT", "Accepteren");
            T.addTranslation("fr", "STR_ACCEPT", "Accepter");
            T.addTranslation("es", "STR_ACCEPT", "Aceptar");
            T.addTranslation("de", "STR_ACCEPT", "Akzeptieren");
            T.addTranslation("ru", "STR_ACCEPT", "Принять ");
            T.addTranslation("cs", "STR_ACCEPT", "Přijmout");
            T.addTranslation("he", "STR_ACCEPT", "רצה");
            T.addTranslation("pl", "STR_ACCEPT", "Akceptuj");
            T.addTranslation("pt", "STR_ACCEPT", "Aceitar");
            T.addTranslation("sl", "STR_ACCEPT", "Prijať");
            T.addTranslation("tr", "STR_ACCEPT", "Aalmak");
            T.addTranslation("zh-CN", "STR_ACCEPT", "接受");
            T.addTranslation("zh-HK", "STR_ACCEPT", "接受");
            T.addTranslation("zh-TW", "STR_ACCEPT", "接受");

            // STR_CANCEL: this block and STR_ABORT give the same text in it, fr, de and pl, and es
            // and pt both pass "Cancelar"; a change to one of these words in one key does not
            // change it in the other.
            T.addTranslation("en", "STR_CANCEL", "Cancel");
            T.addTranslation("it", "STR_CANCEL", "Annulla");
            T.addTranslation("nl", "STR_CANCEL", "Annuleren");
            T.addTranslation("nl-BE", "STR_CANCEL", "Annuleren");
            T.addTranslation("fr", "STR_CANCEL", "Annuler");
            T.addTranslation("es", "STR_CANCEL", "Cancelar");
            T.addTranslation("de", "STR_CANCEL", "Abbrechen");
            T.addTranslation("ru", "STR_CANCEL", "Отмена");
            T.addTranslation("cs", "STR_CANCEL", "zrušení");
            T.addTranslation("he", "STR_CANCEL", "לְבַטֵל");
            T.addTranslation("pl", "STR_CANCEL", "Anuluj");
            T.addTranslation("pt", "STR_CANCEL", "Cancelar");
            T.addTranslation("sl", "STR_CANCEL", "Prekliči");
            T.addTranslation("tr", "STR_CANCEL", "İptal etmek");
            T.addTranslation("zh-CN", "STR_CANCEL", "取消");
            T.addTranslation("zh-HK", "STR_CANCEL", "取消");
            T.addTranslation("zh-TW", "STR_CANCEL", "取消");

            // STR_DECLINE, the negative half of the pair with STR_ACCEPT; as in the blocks above,
            // nl and nl-BE share one text and the three zh tags share one text.
            T.addTranslation("en", "STR_DECLINE", "Decline");
            T.addTranslation("it", "STR_DECLINE", "Rifiuta");
            T.addTranslation("nl", "STR_DECLINE", "Afnemen");
            T.addTranslation("nl-BE", "STR_DECLINE", "Afnemen");
            T.addTranslation("fr", "STR_DECLINE", "Décliner");
            T.addTranslation("es", "STR_DECLINE", "Rechazar");
            T.addTranslation("de", "STR_DECLINE", "Ablehnen");
            T.addTranslation("ru", "STR_DECLINE", "Отклонить");
            T.addTranslation("cs", "STR_DECLINE", "Pokles");
            T.addTranslation("he", "STR_DECLINE", "ירידה");
            T.addTranslation("pl", "STR_DECLINE", "Odrzuć");
            T.addTranslation("pt", "STR_DECLINE", "Declinar");
            T.addTranslation("sl", "STR_DECLINE", "Odmietnuť");
            T.addTranslation("tr", "STR_DECLINE", "Tepmek");
            T.addTranslation("zh-CN", "STR_DECLINE", "下降");
            T.addTranslation("zh-HK", "STR_DECLINE", "下降");
            T.addTranslation("zh-TW", "STR_DECLINE", "下降");

            // STR_IGNORE: es and pt both pass "Ignorar", nl and nl-BE both pass "Negeren", and the
            // zh tags share one text.
            T.addTranslation("en", "STR_IGNORE", "Ignore");
            T.addTranslation("it", "STR_IGNORE", "Ignora");
            T.addTranslation("nl", "STR_IGNORE", "Negeren");
            T.addTranslation("nl-BE", "STR_IGNORE", "Negeren");
            T.addTranslation("fr", "STR_IGNORE", "Ignorer");
            T.addTranslation("es", "STR_IGNORE", "Ignorar");
            T.addTranslation("de", "STR_IGNORE", "Ignorieren");
            T.addTranslation("ru", "STR_IGNORE", "Игнорировать");
            T.addTranslation("cs", "STR_IGNORE", "Ignorovat");
            T.addTranslation("he", "STR_IGNORE", "להתעלם");
            T.addTranslation("pl", "STR_IGNORE", "Ignoruj");
            T.addTranslation("pt", "STR_IGNORE", "Ignorar");
            T.addTranslation("sl", "STR_IGNORE", "Prezri");
            T.addTranslation("tr", "STR_IGNORE", "Aldırmamak");
            T.addTranslation("zh-CN", "STR_IGNORE", "忽略");
            T.addTranslation("zh-HK", "STR_IGNORE", "忽略");
            T.addTranslation("zh-TW", "STR_IGNORE", "忽略");

            // STR_NO: en, it, fr and es all pass "No", and cs and sl both pass "Ne", so several
            // tags resolve to equal strings here.
            T.addTranslation("en", "STR_NO", "No");
            T.addTranslation("it", "STR_NO", "No");
            T.addTranslation("nl", "STR_NO", "Nee");
            T.addTranslation("nl-BE", "STR_NO", "Nee");
            T.addTranslation("fr", "STR_NO", "No");
            T.addTranslation("es", "STR_NO", "No");
            T.addTranslation("de", "STR_NO", "Nein");
            T.addTranslation("ru", "STR_NO", "Нет");
            T.addTranslation("cs", "STR_NO", "Ne");
            T.addTranslation("he", "STR_NO", "לא");
            T.addTranslation("pl", "STR_NO", "Nie");
            T.addTranslation("pt", "STR_NO", "Não");
            T.addTranslation("sl", "STR_NO", "Ne");
            T.addTranslation("tr", "STR_NO", "Hayır");
            T.addTranslation("zh-CN", "STR_NO", "否");
            T.addTranslation("zh-HK", "STR_NO", "否");
            T.addTranslation("zh-TW", "STR_NO", "否");

            // STR_OK: eight tags (en, it, nl, nl-BE, fr, de, cs, pl) pass the text "OK", while es
            // passes "Okay" and pt, sl, he and tr pass words of their own.
            T.addTranslation("en", "STR_OK", "OK");
            T.addTranslation("it", "STR_OK", "OK");
            T.addTranslation("nl", "STR_OK", "OK");
            T.addTranslation("nl-BE", "STR_OK", "OK");
            T.addTranslation("fr", "STR_OK", "OK");
            T.addTranslation("es", "STR_OK", "Okay");
            T.addTranslation("de", "STR_OK", "OK");
            T.addTranslation("ru", "STR_OK", "ОК");
            T.addTranslation("cs", "STR_OK", "OK");
            T.addTranslation("he", "STR_OK", "בסדר");
            T.addTranslation("pl", "STR_OK", "OK");
            T.addTranslation("pt", "STR_OK", "Está bem");
            T.addTranslation("sl", "STR_OK", "V redu");
            T.addTranslation("tr", "STR_OK", "tamam");
            T.addTranslation("zh-CN", "STR_OK", "确认");
            T.addTranslation("zh-HK", "STR_OK", "确认");
            T.addTranslation("zh-TW", "STR_OK", "确认");

            // STR_READ_MORE: texts here are phrases rather than single words and run longer than
            // the other keys, up to the tr text of four words; nl and nl-BE share one phrase and
            // the zh tags share one text.
            T.addTranslation("en", "STR_READ_MORE", "Read more");
            T.addTranslation("it", "STR_READ_MORE", "Leggi");
            T.addTranslation("nl", "STR_READ_MORE", "Lees meer");
            T.addTranslation("nl-BE", "STR_READ_MORE", "Lees meer");
            T.addTranslation("fr", "STR_READ_MORE", "Lire la suite");
            T.addTranslation("es", "STR_READ_MORE", "Leer más");
            T.addTranslation("de", "STR_READ_MORE", "Lesen Sie mehr");
            T.addTranslation("ru", "STR_READ_MORE", "Дополнительно");
            T.addTranslation("cs", "STR_READ_MORE", "Přečtěte si více");
            T.addTranslation("he", "STR_READ_MORE", "קרא עוד");
            T.addTranslation("pl", "STR_READ_MORE", "Czytaj więcej");
            T.addTranslation("pt", "STR_READ_MORE", "Saiba mais");
            T.addTranslation("sl", "STR_READ_MORE", "Prečítajte si viac");
            T.addTranslation("tr", "STR_READ_MORE", "Daha fazla bilgi edinin");
            T.addTranslation("zh-CN", "STR_READ_MORE", "阅读更多");
            T.addTranslation("zh-HK", "STR_READ_MORE", "阅读更多");
            T.addTranslation("zh-TW", "STR_READ_MORE", "阅读更多");

            // STR_RETRY: first key in which zh-HK and zh-TW pass a text that differs from the
            // zh-CN one; every block above gives all three zh tags the same text, and the two
            // password blocks below split them the same way.
            T.addTranslation("en", "STR_RETRY", "Retry");
            T.addTranslation("it", "STR_RETRY", "Riprova");
            T.addTranslation("nl", "STR_RETRY", "Opnieuw");
            T.addTranslation("nl-BE", "STR_RETRY", "Opnieuw");
            T.addTranslation("fr", "STR_RETRY", "Réessayer");
            T.addTranslation("es", "STR_RETRY", "Reintentar");
            T.addTranslation("de", "STR_RETRY", "Wiederholen");
            T.addTranslation("ru", "STR_RETRY", "Повторить");
            T.addTranslation("cs", "STR_RETRY", "Zkuste to znovu");
            T.addTranslation("he", "STR_RETRY", "נסה שוב");
            T.addTranslation("pl", "STR_RETRY", "Spróbuj ponownie");
            T.addTranslation("pt", "STR_RETRY", "Tentar novamente");
            T.addTranslation("sl", "STR_RETRY", "Poskusite znova");
            T.addTranslation("tr", "STR_RETRY", "Yeniden dene");
            T.addTranslation("zh-CN", "STR_RETRY", "重试");
            T.addTranslation("zh-HK", "STR_RETRY", "重試");
            T.addTranslation("zh-TW", "STR_RETRY", "重試");

            // STR_VERSION: en, fr and de all pass "Version", and nl and nl-BE share "Versie".
            T.addTranslation("en", "STR_VERSION", "Version");
            T.addTranslation("it", "STR_VERSION", "Versione");
            T.addTranslation("nl", "STR_VERSION", "Versie");
            T.addTranslation("nl-BE", "STR_VERSION", "Versie");
            T.addTranslation("fr", "STR_VERSION", "Version");
            T.addTranslation("es", "STR_VERSION", "Versión");
            T.addTranslation("de", "STR_VERSION", "Version");
            T.addTranslation("ru", "STR_VERSION", "Версия");
            T.addTranslation("cs", "STR_VERSION", "Verze");
            T.addTranslation("he", "STR_VERSION", "גִרְסָה");
            T.addTranslation("pl", "STR_VERSION", "Wersja");
            T.addTranslation("pt", "STR_VERSION", "Versão");
            T.addTranslation("sl", "STR_VERSION", "Različica");
            T.addTranslation("tr", "STR_VERSION", "Sürüm");
            T.addTranslation("zh-CN", "STR_VERSION", "版本");
            T.addTranslation("zh-HK", "STR_VERSION", "版本");
            T.addTranslation("zh-TW", "STR_VERSION", "版本");

            // STR_YES: nl, nl-BE and de all pass "Ja"; like the other blocks it covers all
            // seventeen tags, so no tag lacks a text for this key.
            T.addTranslation("en", "STR_YES", "Yes");
            T.addTranslation("it", "STR_YES", "Sì");
            T.addTranslation("nl", "STR_YES", "Ja");
            T.addTranslation("nl-BE", "STR_YES", "Ja");
            T.addTranslation("fr", "STR_YES", "Oui");
            T.addTranslation("es", "STR_YES", "Sí");
            T.addTranslation("de", "STR_YES", "Ja");
            T.addTranslation("ru", "STR_YES", "Да");
            T.addTranslation("cs", "STR_YES", "Ano");
            T.addTranslation("he", "STR_YES", "כן");
            T.addTranslation("pl", "STR_YES", "Tak");
            T.addTranslation("pt", "STR_YES", "Sim");
            T.addTranslation("sl", "STR_YES", "Da");
            T.addTranslation("tr", "STR_YES", "Evet");
            T.addTranslation("zh-CN", "STR_YES", "是");
            T.addTranslation("zh-HK", "STR_YES", "是");
            T.addTranslation("zh-TW", "STR_YES", "是");

            // STR_INSERT_PASSWORD: zh-HK and zh-TW share a text that differs from zh-CN, as in
            // STR_RETRY; nl and nl-BE share one text.
            T.addTranslation("en", "STR_INSERT_PASSWORD", "Choose a password");
            T.addTranslation("it", "STR_INSERT_PASSWORD", "Scegli una password");
            T.addTranslation("nl", "STR_INSERT_PASSWORD", "Kies een wachtwoord");
            T.addTranslation("nl-BE", "STR_INSERT_PASSWORD", "Kies een wachtwoord");
            T.addTranslation("fr", "STR_INSERT_PASSWORD", "Choisissez un mot de passe");
            T.addTranslation("es", "STR_INSERT_PASSWORD", "Elije una contraseña");
            T.addTranslation("de", "STR_INSERT_PASSWORD", "Wähle ein Passwort");
            T.addTranslation("ru", "STR_INSERT_PASSWORD", "Введите пароль");
            T.addTranslation("cs", "STR_INSERT_PASSWORD", "Zvolte heslo");
            T.addTranslation("he", "STR_INSERT_PASSWORD", "בחר סיסמה");
            T.addTranslation("pl", "STR_INSERT_PASSWORD", "Wybierz hasło");
            T.addTranslation("pt", "STR_INSERT_PASSWORD", "Escolha uma senha");
            T.addTranslation("sl", "STR_INSERT_PASSWORD", "Izberi Geslo");
            T.addTranslation("tr", "STR_INSERT_PASSWORD", "Bir şifre Şeçin");
            T.addTranslation("zh-CN", "STR_INSERT_PASSWORD", "输入密码");
            T.addTranslation("zh-HK", "STR_INSERT_PASSWORD", "輸入密碼");
            T.addTranslation("zh-TW", "STR_INSERT_PASSWORD", "輸入密碼");

            // STR_VERIFY_PASSWORD, the last block; zh-HK and zh-TW again share a text apart from
            // zh-CN, and after the zh-TW call the method returns with no further step.
            T.addTranslation("en", "STR_VERIFY_PASSWORD", "Verify password");
            T.addTranslation("it", "STR_VERIFY_PASSWORD", "Ripeti password");
            T.addTranslation("nl", "STR_VERIFY_PASSWORD", "Verifieer wachtwoord");
            T.addTranslation("nl-BE", "STR_VERIFY_PASSWORD", "Verifieer wachtwoord");
            T.addTranslation("fr", "STR_VERIFY_PASSWORD", "Vérifier le mot de passe");
            T.addTranslation("es", "STR_VERIFY_PASSWORD", "Verificar contraseña");
            T.addTranslation("de", "STR_VERIFY_PASSWORD", "Passwort bestätigen");
            T.addTranslation("ru", "STR_VERIFY_PASSWORD", "Подтвердите пароль");
            T.addTranslation("cs", "STR_VERIFY_PASSWORD", "Potvrďte heslo");
            T.addTranslation("he", "STR_VERIFY_PASSWORD", "אמת סיסמה");
            T.addTranslation("pl", "STR_VERIFY_PASSWORD", "Zweryfikuj hasło");
            T.addTranslation("pt", "STR_VERIFY_PASSWORD", "Verifique a senha");
            T.addTranslation("sl", "STR_VERIFY_PASSWORD", "Potrdi geslo");
            T.addTranslation("tr", "STR_VERIFY_PASSWORD", "Şifreyi doğrula");
            T.addTranslation("zh-CN", "STR_VERIFY_PASSWORD", "验证密码");
            T.addTranslation("zh-HK", "STR_VERIFY_PASSWORD", "驗證密碼");
            T.addTranslation("zh-TW", "STR_VERIFY_PASSWORD", "驗證密碼");
        }
    }
}
