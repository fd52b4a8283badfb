/*
 * Builds a self-contained HTML page that reports a page load failure. The failed address and the
 * error text are HTML-encoded and placed into fixed markup. The page has a Retry link back to that
 * address and a fixed dashboard link, and its logo is embedded as a data URI, so the image needs
 * no separate request.
 */
namespace TelteZo.Desktop;

using System.Net;

/// <summary>
/// The class holds only constants and one pure function, so Render returns the same HTML for the
/// same two arguments.
/// </summary>
public static class DesktopOfflinePage
{
    public const string OfflinePageUrl = "https://cloud.vehicle-portal.example/desktop/offline";
    /// <summary>
    /// The logo is embedded directly as the img element's src attribute value, so showing it needs
    /// no file or network access.
    /// </summary>
    public const string LogoDataUri = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADcAAAA6CAYAAAAURcGYAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAzfSURBVGhD7ZoJUFTXmscvioosPhDZZFFBhEDT3ayyyyISdhBk3xEIoiwqICjgAgbZRDSyKQoKKsqmbBoFFRGNYuISTYJb4sQ8Y+K8l5fJzLw38/3nIF01VTM1T0HJGy1+Vbfqdvc95zs/zvadbrhJJpnkH0Nubu70pqamqe/+tWKqSOm/GflAdPv+MSn3rsLmnLjo9v1jsufeVSZabp6ew7ro1Tmd0+T0gkRv/X5MhJy6nkO8wMKnxMLGe0N5TeNfn/z8J2zesfcnnpFz0mL7gAruD7rGokcnlrcsJzFXc3Hk1uIqDN0dxrmBa2g80Y0DB1qorasP/ddu4tbwY4THZz6TkNOyYM9P7JR4QzlljpP21hV+WLg8OPFcZk7Jd2V765GRW4KvHz2mrNxdaGxvoMr27XTgWB2tzfiYjp/sobTsYtTUNVHS2i33Pf1XdbHy2zhOxpXVJz9a7VtiHHJyHKcWZe8c2rV1+54/91++iQcPf8Y3w39E16cXsKPkE/RfGaLC0lqqbqil4Bx3cAqSyNiRSWvT8iktp5j14jkqLa9Ga1cvTl65ibard3C47Swyc4p/srYPaGEhAlgcydFwb8DY5P5g5B2Q+EPtkZP48cWvePb9rzje3obV+TGI2OlFyVnZdPHKDbr74BGtSt1GuYVF9FFqDh0/3ksbssuRnbeLIhKyaPDWl7Sv7QztilhJ53lqtMvLk2r27MPgt3/Ekxe/oP7oKbh4xTzkuBmaosDjY4xyvqX7mnB2YAiRqWvJdo0FQnbLYctZDlm99lTyyT5KTv+Y+q5cJ7cV8VRz8ATpm/kgKTUXBha+2FG2j5x941gvdVPM+jx0lu8l0hQjSHMYlOFQpLuQkpI30Z3H/4T88oNgU9JGFHh8jE1ubsD6/ArsP9AG1aDZiOudh6R2dcQdsoHnnko6fONHSttURLtqDlNiRj75hyfT1/cfUXFpBW6w3rJeFoxkNiwzNhchf89h2tx1j9x8UqlSYIJfVDlAkcPaaVOp4dPLGJFnPWcnCjw+xiansGLf0Q6caDkLszRluFQ7wXz7TphlnoLr+gNoHLiH7K2llMQEt35SB2e/OOro6aMRCnZWkYVLGJK27abE9Dzsb2ynwtZLxClZQiujEUsCN6NLVwstsmJo6x9C/q59TI6zH407TsYmN939/MB19PZegMJyf/AyjiOwsAvRW6rATdOFx6oC1LZ+SkZL/EhbsBQmSwPhG5ZEt7/8Clp8J1i7hcN0yXJYsfd3Vx+isNRt4MQXQhicDduSbmiz+kwF7vji1h00tXWPyP2ew5JbcqrnPAavfAaz2DIE5DdCySIU9v4pxM0wAKfmBFmeBzg5ds/NYtcccFKLIKcoRFD0Wly8fJWa27vpuydPMTz8ED2n+8jaKQScuguit9eRWdoBKIfk48HwMA42to7IGY2GHSdjlNPbwYZL/+WrSNpRQ/5ZFTRV2xdWHgnIL6nBvvpmNLefptO9l6i8qh7hsesgq8iDio4tms9cYEPxBN3++j7d+Pw2fdo3gJu371H/wFVSF3ph+lxHzHZYjSUfFeD2nS+Rnlv0Hyze77lasg0oZv0/d549j5CUPJLkBUBVzxUp6VsRFJEC7+gMJG8sQu2hE9TQ3Ek9fSOSB8kjPAVF+4+iuu4IGo61kteKWDJcFg7rFWsgpW6JBUbumKNpD07LB8YBGTh7oR+ewYk/sngyo2HHyRjlOANL75v7j7VC2Wg5ePZRFBWfRhqaFpjH/xBuUbn4uKyWlrhH0Ma8MpJWMYKupQ/5xqxHQk4pCnfXoO5oK527cJlaO87S+cEhdLIePdbSSVW1jSSlYIX5lv6obmzGB+Ye10Qhx89Y5aTnGh8KS90Kj6B46ug+R+0dp3GS5Y1Pn9yl58M9+OHZ92ju7sOla5/T0ZOnsamoghz9YhGZXoCQhAwUVNTTt09/oD/98itufXUfTSfPkKlLDJI2FSMsLoO0zX2QsLEQM5WFtaKQ42esctw0jZhFlgFoPZCOyup9ZGXng8CYTNy9fpgeDGyj/OI9VHuknYZYw0/2XsLKtDzMN3aDsa0PwlgvR6/JomXeUXTu4iC1dfQQWxVJhe8OwdIYNNWXkH+wLwRO0WwxUYoSRRw/Y5bjFJXEZPT+zcwlGl5R6fCPTEHEmhyEri+DrlUoDG18yMU/gdzD10HT2BWyGiYQm6WDabJ6iEzKxoa8nbRseQzll1bQ7Xv36OrQF1RWeYjNzQYa+vw6hcevwxQJnb+y1FJFFHD8jFFOQl5eXmaKtPYpbpbBv09XMoH8QlsssvSFprkv2+t0YGjtSx5swdAz/hDS820wRdEIgZEakJhniTm6S2Hm4E/2LqEkqWwCI8dg2HpEwco1Ah+YekDbyI1kVBf/WUxKs2ckzkKWoojijo9XyEmIyRs2TVM0+4yT5N0VkxV8N0vV5Ccz+4AXfuEpf1u1fhsyt5Qiv2gvPkrOJdsPI7BxSyn5RqeTtl0E5piGQolnz4bbTOhZ2UFqUQQ0DEPhHZwOB5dV0OS7oayiDsXl+9lpoYTC4jPJIzDxX8ydgn9S01/6XFzR7FsxedO7YgoWV6bM5meL2vT6vEJOjJuu9SC7oIblht9g6It72FnRCPE5Fiyz4LF5oQMbt5WoZMs8N0MfumZ+mKW5lB1xLEevmcaYqS7AjgZ9bKriY+1uQ+QdE2JFMg+ba63AdxJiiiTbAuQc2WXL6rABJ8suhSXgJO3ASbBrDvtcxR5isrydoja9Pq8elko9tY0dePrDM/hHpWEkT4xYlQ37ZZHw8Ix/mekPsFOAs3c8xBXMWQ8FQNPQA9auMYhbkw++rTv8EvRx4JIAnQ/5CEgVICyNjy0HeTD3FELHQgiL5YZYaGkExzAjKPLMmKA5HMJM4RZvilla7I8kZ4kpMjqRoga9Pq+W0xgcvH7n5dcFU+eY4Lff/hUHG1peSja1dFH/5c/YPtVN9x8+pni2RVwcuEb1ja10j2Ui7Z3n6Punz4llUdh8zAA5DULW20KkVQpYLxqgrIOP2gEDtH5jgKpeA3Q/MkDGXtbDxQJUdPNRdcYAWw6zMtPNmZxuhKhBr88r5KZx0nqPr9+6i8jETVjqHYvhR49p5ycHwVIs1lBlXBy8/vJ0vf9wCz369jsqq6jHUSZ95bPPqZIlxydaz2CmqjHi2viwTmYNFTNADJN03iBEYrsQ+u58RDMBfU8B/AoEiKs2REGfECk1QlpXJUDUdlaGDW9ORtdN1KbX5xVyKnILrH+79+ARzvYPYuj2HQqKXoequiaWbdS+zOgfPXlCS9wisa24isBQ/8AR5dWNNHTzDh050kqB4ekkpjYf6UMmWOgmYENODzGnDGGfYYT4LmMscOQjvscISqYGiDhhCNM4lmTXGSH4kDH8K40xbykTmyHAjFlabPEcI39XTmKuhbSGLbzC1mNF7EaYLovClNlGWM72NwvXaMgtdEBgfBamq1qxPc0T7oGr2XawCNKqFizxLUUcG6bzDVyhoGcOwxATSM4TsjLmsIlxhJIxH2rOAraCGkMYYgslvh2s452gJLCDirk1TOIsoeNtzupeDDEZgz7WGrHRRo2BvysnqafMSevEs3x5A1tYtnKywu7ZOi5Q4XswuZXwjkyHjUcs7LziICVvCGffBHZAXQUztn/VsXnp4BmDLLZV7GVDdbFNJPzD16KkvJaW+6ZihpwZjGyjsdg5BjYuiXDwXQOeZRQU9L0wVcGKzVPBLnYIWcvN1PfgFBSkRS0aG69eUP4HUzRCOGndQjk1k4MaH9i1zOM5YZlvPJy9o2Fg6QNXJqcucINnSApUeS4Q2gXBZcUqqOg7Y56hO2w9Y2HkEMyGmg68AhIQtHI9zJ3DIadm9qOEPO8AN0MzjxOfO/Kd5pszZrn/hWzESKM3ltZiZ2U9ZqtZgVO0wwyTEMz3SIWmXxYWBm2GfnAuFrDXnB7LZMT14Ru0BrXHTmFlZjGUF9m9YBUJRut7i7y53AjyoWp6jv+5ZXcd+i5fh19YKnFSPMho2kGZ7Xn2H+Vhjp4zxJUXQ36uGfIL9+J4zwUEJW2FrJrZU1bBm524/y/ejtwIMxwVF1g+3VRUgxd/+QuamjshNHFnS/98lmloY6qkDkIjUnHlxi1q7DgHxxWJmDmbP8QKao2WnwDentxL1MSldbvCWQZzceg2mk9foE1bd5KPfyx272/Ek+fPUdfSzebmciatUcmenzlabIJ4y3IipFar6tj/7BaRBr/VW0a+zkN4WgGWBayGpILwK46b7iV6cGKZGLmXqHOS2hUq+k5/018SBEkV42ccNzuLvf/mvwG8LhMoJ0KKz3FzE9iNwujr35GJl/sHMin3rjIp964yKfeu8l7Lvdf/+1VVVTWN9d6U9+ESKU0yyf8/OO6/AByGrA8CxslsAAAAAElFTkSuQmCC";

    /// <summary>
    /// The result is one complete document with inline styles. Both inputs appear twice in effect:
    /// the address shows as visible text and is also the Retry link's href, and the error text
    /// shows in the Browser Error box.
    /// </summary>
    public static string Render(string failedUrl, string errorText)
    {
        // A blank or whitespace address is replaced with the fixed dashboard address, and any
        // other address is trimmed. The result is then HTML-encoded, which turns characters such
        // as <, &, and quotes into entities. That keeps the value as plain text in the page body
        // and inside the quoted href attribute. So the Retry link on a page built with a blank
        // address leads to the dashboard.
        var safeUrl = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(failedUrl) ? "https://cloud.vehicle-portal.example/admin/dashboard.php" : failedUrl.Trim());
        // Blank error text becomes a generic no-response message, and other text is trimmed and
        // encoded the same way as the address, so the error shows as text rather than markup.
        var safeErrorText = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(errorText) ? "The service did not respond." : errorText.Trim());
        // With $$ raw interpolation, only double-brace holes are substituted, so the single braces
        // of the CSS rules stay literal. Any edit that adds an inserted value must use the
        // double-brace form, and any new CSS can keep plain braces.
        return $$"""
<!doctype html>
<html lang="en">
<head>
  <meta charset="utf-8">
  <meta name="viewport" content="width=device-width, initial-scale=1">
  <title>PRIVETIX Fleet Offline</title>
  <style>
    :root {
      color-scheme: dark;
      font-family: "Segoe UI", Arial, sans-serif;
      background: #08111f;
      color: #f8fafc;
    }
    body {
      margin: 0;
      min-height: 100vh;
      display: grid;
      place-items: center;
      background:
        linear-gradient(135deg, rgba(20,184,166,.16), rgba(59,130,246,.08)),
        #08111f;
    }
    main {
      width: min(760px, calc(100vw - 48px));
      border: 1px solid rgba(148,163,184,.32);
      border-radius: 18px;
      background: rgba(15,23,42,.88);
      box-shadow: 0 24px 70px rgba(0,0,0,.34);
      padding: 34px;
    }
    .eyebrow {
      color: #38bdf8;
      font-size: 12px;
      font-weight: 800;
      letter-spacing: .08em;
      margin: 0 0 10px;
      text-transform: uppercase;
    }
    .brand {
      align-items: center;
      display: flex;
      gap: 14px;
      margin-bottom: 14px;
    }
    .logo {
      background: rgba(255,255,255,.08);
      border: 1px solid rgba(148,163,184,.24);
      border-radius: 14px;
      height: 58px;
      object-fit: contain;
      padding: 8px;
      width: 58px;
    }
    h1 {
      font-size: clamp(30px, 5vw, 46px);
      line-height: 1.05;
      margin: 0 0 14px;
    }
    p {
      color: #cbd5e1;
      font-size: 16px;
      line-height: 1.55;
      margin: 0 0 16px;
    }
    .meta {
      display: grid;
      gap: 10px;
      margin: 22px 0;
    }
    .meta div {
      overflow-wrap: anywhere;
      border: 1px solid rgba(148,163,184,.24);
      border-radius: 10px;
      background: rgba(2,6,23,.62);
      padding: 12px 14px;
    }
    .meta span {
      color: #94a3b8;
      display: block;
      font-size: 12px;
      font-weight: 800;
      letter-spacing: .06em;
      margin-bottom: 4px;
      text-transform: uppercase;
    }
    .actions {
      display: flex;
      flex-wrap: wrap;
      gap: 12px;
      margin-top: 22px;
    }
    a {
      align-items: center;
      border-radius: 10px;
      display: inline-flex;
      font-weight: 800;
      justify-content: center;
      min-height: 44px;
      padding: 0 18px;
      text-decoration: none;
    }
    .primary {
      background: #38bdf8;
      color: #06121f;
    }
    .secondary {
      border: 1px solid rgba(148,163,184,.36);
      color: #f8fafc;
    }
  </style>
</head>
<body>
  <main>
    <div class="brand">
      <img class="logo" src="{{LogoDataUri}}" alt="PRIVETIX Fleet logo">
      <p class="eyebrow">PelbeZa Logic Desktop</p>
    </div>
    <h1>PRIVETIX Fleet service is offline</h1>
    <p>The desktop app could not reach the PRIVETIX Fleet cloud service. Check the server, internet connection, VPN/firewall rules, or IIS status, then retry this page.</p>
    <div class="meta">
      <div><span>Page</span>{{safeUrl}}</div>
      <div><span>Browser Error</span>{{safeErrorText}}</div>
    </div>
    <div class="actions">
      <a class="primary" href="{{safeUrl}}">Retry</a>
      <a class="secondary" href="https://cloud.vehicle-portal.example/admin/dashboard.php">Open Dashboard</a>
    </div>
  </main>
</body>
</html>
""";
    }
}
