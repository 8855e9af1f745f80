function popup_share(url, w, h) {
    window.open(url, "share", "width=" + w + ",height=" + h);
}

function esc(s) {
    return String(s == null ? "" : s).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/"/g, "&quot;");
}

function request(method, url, body, done) {
    var x = new XMLHttpRequest();
    x.open(method, url);
    x.setRequestHeader("Content-Type", "application/json");
    x.onload = function () { done(JSON.parse(x.responseText)); };
    x.send(body && JSON.stringify(body));
}

function commentItem(c) {
    return "<li>" + esc(c.CommentedBy) + ": " + esc(c.Description) + "</li>";
}

function like(link, id) {
    request("GET", "/Home/Feed" + link.textContent + "?feedId=" + id, null, function (r) {
        if (r.data1 == "false") {
            location = "/Account/Login";
            return;
        }
        document.getElementById("likes" + id).textContent = r.data1;
        link.textContent = r.data2;
    });
    return false;
}

function comment(form, id) {
    request("POST", "/api/FeedsComment", { FeedId: id, Description: form.Description.value }, function (c) {
        document.getElementById("comments" + id).innerHTML += commentItem(c);
        form.Description.value = "";
    });
    return false;
}

function loadFeeds(list) {
    request("GET", "/api/FeedsComment?feedtype=" + list.getAttribute("data-feedtype") + "&CategoryId=" + list.getAttribute("data-category"), null, function (posts) {
        list.innerHTML = posts.map(function (p) {
            var id = p.FeedPostId;
            return "<div><img src=\"" + esc(p.FeedImage) + "\" alt=\"\" width=\"120\" /> <a href=\"" + esc(p.webLink) + "\">" + esc(p.Title) + "</a> " +
                esc(p.FeedSource) + "<p>" + esc(p.ShortDesc) + "</p>" + esc(p.PublishDate) +
                " <span id=\"likes" + id + "\">" + esc(p.LikeCount) + "</span> <a href=\"#\" onclick=\"return like(this, " + id + ")\">" + p.Like + "</a>" +
                " <a href=\"/Home/FeedComment/" + id + "\">" + esc(p.CommentCount) + "</a>" +
                " <a href=\"" + esc(p.shareFBlink) + "\">Facebook</a> <a href=\"" + esc(p.shareT1) + "\">Twitter</a>" +
                "<ul id=\"comments" + id + "\">" + p.comments.map(commentItem).join("") + "</ul>" +
                "<form onsubmit=\"return comment(this, " + id + ")\"><input name=\"Description\" /> <input type=\"submit\" value=\"Comment\" /></form></div>";
        }).join("");
    });
}

if (document.getElementById("feeds"))
    loadFeeds(document.getElementById("feeds"));
